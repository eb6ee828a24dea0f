namespace Agent.SnmpService
{
    /// <summary>
    /// The command comes in untyped, so the signature places no limit on what may be passed.
    /// </summary>
    public interface IHandler
    {
        void Handle(object command);
    }
}
