using System;

namespace Agent.ControlPanel.Annotations
{
    /// <summary>
    /// XAMLStyler disables the correct formatting of [Flags] enums, due to a change in .net. 
    /// This type extracts the Annotation enums from JetBrains.Annotations, and thereby allows
    /// the 'correct' formatting via XAMLStyler.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Combines Access, Assign and fixed-signature instantiation: 1 | 2 | 4 = 7.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 1,
        /// <summary>Indicates implicit assignment or instantiation of marked entity</summary>
        Assign = 2,
        /// <summary>Indicates implicit instantiation of a type with fixed constructor signature. That means any unused constructor parameters won't be reported as such.</summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Indicates implicit instantiation of a type</summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// XAMLStyler disables the correct formatting of [Flags] enums, due to a change in .net. 
    /// This type extracts the Annotation enums from JetBrains.Annotations, and thereby allows
    /// the 'correct' formatting via XAMLStyler.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Equals Itself, value 1.
        /// </summary>
        Default = Itself,
        /// <summary>
        /// WithMembers is Itself | Members = 1 | 2 = 3.
        /// </summary>
        Itself = 1,
        /// <summary>Members of entity marked with attribute are considered used</summary>
        Members = 2,
        /// <summary>Entity marked with attribute and all its members considered used</summary>
        WithMembers = Itself | Members
    }
}
