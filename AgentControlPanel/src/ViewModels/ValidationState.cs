/*
 * Runs the DataAnnotations validation attributes found by reflection on a view model's public
 * properties, and keeps one error message per failing property. The constructor caches each
 * attributed property's attributes and a getter. Validate reads the current values, rebuilds the
 * error table and reports changes through the supplied callback, and the indexer, Error and
 * InvalidPropertiesCount then serve those results. Nothing is checked until Validate runs, so
 * IsValid starts false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Agent.ControlPanel.ViewModels
{
    public sealed class ValidationState<TViewModel>
    {
        private readonly TViewModel _viewModel;
        
        /// <summary>
        /// Maps a property name to its message, and only properties that failed the last Validate
        /// call have entries.
        /// </summary>
        private readonly Dictionary<string, string> _validationErrors = new Dictionary<string, string>();

        /// <summary>
        /// Holds only properties carrying at least one ValidationAttribute, inherited attributes
        /// included; _propertyGetters has the same keys.
        /// </summary>
        private readonly Dictionary<string, ValidationAttribute[]> _validators;

        private readonly Dictionary<string, Func<TViewModel, object>> _propertyGetters;
        
        private readonly Action<string> _onPropertyChanged;

        private bool _valid;

        public string this[string propertyName]
        {
            // An empty string, not null, means no error, and that includes properties that are
            // never validated.
            get { return _validationErrors.TryGetValue(propertyName, out var error) ? error : string.Empty; }
        }

        public string Error
        {
            // Joins the messages with newlines, so two failing properties give a two-line text.
            get { return string.Join(Environment.NewLine, _validationErrors.Where(x => !string.IsNullOrEmpty(x.Value)).Select(x => x.Value)); }
        }

        public int InvalidPropertiesCount
        {
            get { return _validationErrors.Count(x => !string.IsNullOrEmpty(x.Value)); }
        }

        public int TotalPropertiesWithValidationCount
        {
            get {  return _validators.Count(); }
        }

        public ValidationState(TViewModel viewModel, Action<string> onPropertyChanged)
        {
            _viewModel = viewModel;

            _onPropertyChanged = onPropertyChanged;
            
            // Uses the runtime type, so attributed properties of a derived view model count even
            // when TViewModel is a base type.
            _validators = viewModel.GetType().GetProperties()
                .Where(p => GetValidations(p).Length > 0)
                .ToDictionary(p => p.Name, GetValidations);

            _propertyGetters = viewModel.GetType().GetProperties()
                .Where(p => GetValidations(p).Length > 0)
                .ToDictionary(p => p.Name, GetValueGetter);
        }

        public bool Validate()
        {
            // The keys are captured before clearing so that properties that just became valid are
            // still notified and their bound error display clears.
            var previousErrorProperties = _validationErrors.Select(x => x.Key).ToArray();

            _validationErrors.Clear();

            // Pairs every attribute with its property and keeps the failing pairs, so a property
            // failing two attributes yields two tuples.
            var newErrors = _validators
                .SelectMany(validator => validator.Value, (validator, attribute) => new { validator, attribute })
                .Where(a => !a.attribute.IsValid(_propertyGetters[a.validator.Key].Invoke(_viewModel)))
                .Select(a => Tuple.Create(a.validator.Key, LocalizedValueFor(a.attribute)))
                .ToArray();

            foreach (var error in newErrors)
            {
                // The indexer overwrites, so only the message of the later failing attribute
                // survives for each property.
                _validationErrors[error.Item1] = error.Item2;
            }
            
            // Union drops duplicates, so a property that failed both before and now is notified
            // once.
            foreach (var property in previousErrorProperties.Union(newErrors.Select(x => x.Item1)))
            {
                _onPropertyChanged(property);
            }

            _onPropertyChanged("Error");
            _onPropertyChanged("InvalidPropertiesCount");

            IsValid = _validationErrors.Count == 0;

            return IsValid;
        }

        private string LocalizedValueFor(ValidationAttribute attribute)
        {
            var localizedValue = Cultures.CultureResources.LocalizedValueFor(attribute.ErrorMessage);

            // Falls back to the attribute's raw ErrorMessage when no localized text comes back.
            return string.IsNullOrEmpty(localizedValue) ? attribute.ErrorMessage : localizedValue;
        }

        private ValidationAttribute[] GetValidations(PropertyInfo property)
        {
            return (ValidationAttribute[])property.GetCustomAttributes(typeof(ValidationAttribute), true);
        }

        private Func<TViewModel, object> GetValueGetter(PropertyInfo property)
        {
            // Each call reads the value through reflection, and only the PropertyInfo is cached.
            return viewmodel => property.GetValue(viewmodel, null);
        }

        public void ValidationExceptionsChanged(int count)
        {
            _onPropertyChanged("InvalidPropertiesCount");
        }

        public bool IsValid
        {
            get { return _valid; }
            set
            {
                _valid = value;
                // Notifies on every assignment, even when the value is unchanged.
                _onPropertyChanged("IsValid");
            }
        }
    }
}
