/*
 * Holds the settings for reaching a remote server, optionally through a proxy with credentials, as
 * a serializable data contract.
 */
namespace Agent.Data.Remote {

  using System;

  using System.Runtime.Serialization;

  /// <summary>
  /// The contract name and namespace fix the serialized form, so renaming this class leaves stored
  /// data readable.
  /// </summary>
  [DataContract(Name = "ServiceConnection", Namespace = "Agent")]
  public class ConfigConnection {

    [DataMember]
    public Uri ServerUri { get; set; }


    [DataMember]
    public Guid? LocationGuid { get; set; }


    [DataMember]
    public ProxyType ProxyType { get; set; }


    [DataMember]
    public Uri ProxyUri { get; set; }


    [DataMember]
    public ProxyAuthentication ProxyAuth { get; set; }


    [DataMember]
    public string Username { get; set; }


    [DataMember]
    public string Password { get; set; }
  }
}
