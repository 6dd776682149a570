namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// Session services of the host application, handed in to the exporters.
    /// </summary>
    public interface ISessionService
    {
        ProtocolRules GetProtocolRules(Session session);
    }

    /// <summary>
    /// The rules a session's protocol is checked against.
    /// </summary>
    public class ProtocolRules
    {
        public InstrumentCapability InstrumentCapability { get; set; }
    }

    /// <summary>
    /// What the instrument of a session can do; handed on to the run log entries.
    /// </summary>
    public class InstrumentCapability
    {
    }
}
