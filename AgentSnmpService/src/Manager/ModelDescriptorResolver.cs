/*
 * Identifies a networked device over SNMP and packs what it finds into a ModelDescriptor. Resolve
 * reads sysObjectID, sysDescr and a model name over one channel from the injected factory, in that
 * order, because the manufacturer id is taken from sysObjectID and then picks which model-name OID
 * to ask for. The channel is disposed before the printer key is built, since that step runs its
 * own SNMPv1 walk of the host-resources device table through Messenger rather than the channel.
 * The channel lookups turn a missing value into null instead of failing, so the descriptor's
 * sysObjectId, description, manufacturer id and model name may each be null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using log4net;

namespace Agent.SnmpService.Manager
{
    public class ModelDescriptorResolver : IModelDescriptorResolver
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ISnmpChannelFactory _snmpChannelFactory;
        /// <summary>
        /// Compared whole against the reported sysObjectID; a device answering with just this
        /// four-arc value is given the fixed enterprise OID set in ResolveSysObjectId instead,
        /// which then yields a manufacturer id.
        /// </summary>
        private readonly ObjectIdentifier _xeroxColorQubeOid = new ObjectIdentifier("1.3.6.1");
        /// <summary>
        /// The SNMP private enterprises arc; the number right after it in a sysObjectID is taken as
        /// the manufacturer id.
        /// </summary>
        private readonly ObjectIdentifier _privateEnterprisesOid = new ObjectIdentifier("1.3.6.1.4.1");

        public ModelDescriptorResolver(ISnmpChannelFactory snmpChannelFactory)
        {
            _snmpChannelFactory = snmpChannelFactory;
        }

        /// <summary>
        /// Blocking: three channel reads, or four when the vendor model-name OID gives nothing,
        /// followed by a walk that may be tried twice.
        /// </summary>
        public ModelDescriptor Resolve(IPAddress ipAddress, string community)
        {
            Log.Debug($"Resolving {ipAddress} with community {community}");
            ObjectIdentifier sysObjectId;
            string sysDescription;
            int? manufacturerId;
            string modelName;

            using (var snmpChannel = _snmpChannelFactory.Create(ipAddress, community))
            {
                sysObjectId = ResolveSysObjectId(snmpChannel, ipAddress);
                Log.Debug($"Resolving finished {ipAddress} with community {community}. SysObjectId: {sysObjectId}");

                sysDescription = ResolveSysDescription(snmpChannel, ipAddress);
                Log.Debug($"Resolving finished {ipAddress} with community {community}. SysDescription: {sysDescription}");

                // Needs no network call: it only inspects the OID read just above, so a null there
                // gives a null id.
                manufacturerId = ResolveManufacturerId(sysObjectId, ipAddress);
                Log.Debug($"Resolving finished {ipAddress} with community {community}. ManufacturerId: {manufacturerId}");

                // manufacturerId goes to OidStore.GetModelNameOid even when it is null.
                modelName = ResolveModelName(snmpChannel, manufacturerId, ipAddress);
                Log.Debug($"Resolving finished {ipAddress} with community {community}. ModelName: {modelName}");
            }

            // Runs after the channel is disposed; sysObjectId and sysDescription are used here
            // only when the walk yields neither a device type nor a description.
            var printerKey = ResolvePrinterKey(ipAddress, community, sysObjectId, sysDescription);
            Log.Debug($"Resolving finished {ipAddress} with community {community}. Printer key {printerKey} extracted.");
            return new ModelDescriptor(manufacturerId, printerKey, sysObjectId, sysDescription, modelName);
        }

        private ObjectIdentifier ResolveSysObjectId(ISnmpChannel snmpChannel, IPAddress ipAddress)
        {
            return snmpChannel
                .Get(OidStore.SysObjectIdOid)
                .MatchWith(
                    x =>
                    {
                        Log.Debug(
                            $"ResolveSysObjectId for {ipAddress} get {nameof(OidStore.SysObjectIdOid)} {OidStore.SysObjectIdOid} ; got {x}");
                        // The cast assumes the agent returned an OID-typed value for sysObjectID.
                        var objectIdentifier = (ObjectIdentifier) x.Data;
                        if (objectIdentifier == _xeroxColorQubeOid)
                        {
                            objectIdentifier = new ObjectIdentifier("1.3.6.1.4.1.253");
                            Log.Debug(
                                $"ResolveSysObjectId for {ipAddress} got _xeroxColorQubeOid so using {objectIdentifier} as sysObjectId");
                        }

                        return objectIdentifier;
                    },
                    () =>
                    {
                        Log.Debug(
                            $"ResolveSysObjectId for {ipAddress} got NULL");
                        return null;
                    });
        }

        private static string ResolveSysDescription(ISnmpChannel snmpChannel, IPAddress ipAddress)
        {
            return snmpChannel
                .Get(OidStore.SysDescriptionOid)
                .MatchWith(
                    x =>
                    {
                        Log.Debug(
                            $"ResolveSysObjectId for {ipAddress} get {nameof(OidStore.SysDescriptionOid)} {OidStore.SysDescriptionOid} ; got {x}");
                        return ((OctetString)x.Data).ToNormalizedString();
                    }, 
                    () =>
                    {
                        Log.Debug(
                            $"ResolveModelName for {ipAddress} get {nameof(OidStore.SysDescriptionOid)} {OidStore.SysDescriptionOid} ; got NULL");
                        return null;
                    });
        }

        private int? ResolveManufacturerId(ObjectIdentifier sysObjectId, IPAddress ip)
        {
            // A device that gave no sysObjectID has no manufacturer id.
            if (sysObjectId == null)
            {
                return null;
            }
            
            var numArray = sysObjectId.ToNumerical();
            Log.Debug($"ResolveManufacturerId for {ip} got {string.Join(",", numArray)} ToNumerical()");

            ObjectIdentifier parentIdentifier;
            try
            {
                // Keeps the first six arcs to compare with the enterprises prefix; if the
                // constructor rejects the truncated array with ArgumentException, the error is
                // logged and the id is null.
                parentIdentifier = new ObjectIdentifier(numArray.Take(6).ToArray());
            }
            catch (ArgumentException e)
            {
                Log.Error(
                    $"Failed to init ObjectIdentifier for {ip} sysObjectId:{sysObjectId} numeric:{string.Join(",", numArray)}",
                    e);
                return null;
            }

            // Example: 1.3.6.1.4.1.11.2.3 has the prefix and a seventh arc, so the result is 11;
            // 1.3.6.1.4.1 alone, or any OID outside the enterprises tree, gives null.
            if (numArray.Length < 7 || !_privateEnterprisesOid.Equals(parentIdentifier))
            {
                return null;
            }

            // The seventh arc comes out of ToNumerical as a uint and is cast to int? here.
            return (int?) numArray[6];
        }

        private static string ResolveModelName(ISnmpChannel snmpChannel, int? manufacturerId, IPAddress ipAddress)
        {
            // The vendor-specific OID is asked first; when it has no value the printer-name OID is
            // tried next, and null comes back only if both give nothing usable.
            var modelNameOid = OidStore.GetModelNameOid(manufacturerId);
            return snmpChannel
                .Get(modelNameOid)
                .MatchWith(
                    x =>
                    {
                        Log.Debug(
                            $"ResolveModelName for {ipAddress} get {nameof(modelNameOid)} {modelNameOid} ; got {x}");
                        return ((OctetString) x.Data).ToNormalizedString();
                    },
                    () =>
                    {
                        //try alternative
                        return snmpChannel
                            .Get(OidStore.PrinterNameOid)
                            .MatchWith(
                                x =>
                                {
                                    Log.Debug(
                                        $"ResolveModelName for {ipAddress} get {nameof(OidStore.PrinterNameOid)} {modelNameOid} ; got {x}");
                                    // Only the text before the first semicolon is kept, e.g.
                                    // "Model X;SN 42" gives "Model X"; a blank first part gives
                                    // null.
                                    var name = ((OctetString) x.Data).ToNormalizedString()
                                        .Split(';');
                                    if(name.Length > 0 && !string.IsNullOrWhiteSpace(name[0]))
                                        return name[0];
                                    return null;
                                },
                                () =>
                                {
                                    Log.Debug(
                                        $"ResolveModelName for {ipAddress} get {nameof(OidStore.PrinterNameOid)} {modelNameOid} ; got NULL");
                                    return null;
                                });
                        
                    });
        }

        /// <summary>
        /// The key is Tuple.ToString of the hrDevice pair, e.g. "(1.3.6.1.2.1.25.3.1.5, Desc)".
        /// When both items are null it reads "(, )". In that case sysObjectId without its leading
        /// dot (empty when the device gave none) and sysDescr are used instead, with no space after
        /// the comma.
        /// </summary>
        private string ResolvePrinterKey(IPAddress ipAddress, string community, ObjectIdentifier sysObjectId,
            string sysDescription)
        {
            var printerKey = GetDeviceIdAndDesc(ipAddress, community).ToString();
            if (printerKey == "(, )")
            {
                printerKey =
                    $"({sysObjectId?.ToStringWithoutLeadingDot()},{sysDescription})";
            }

            return printerKey;
        }

        /// <summary>
        /// Reads the type and description of one device row from the hrDevice table
        /// (1.3.6.1.2.1.25.3.2) by walking it with SNMPv1 on port 161 with its own timeout, 15000
        /// ms by default.
        /// </summary>
        private Tuple<ObjectIdentifier, string> GetDeviceIdAndDesc(IPAddress ip, string community, int timeoutInMilliseconds = 15000)
        {
            var endPoint = new IPEndPoint(ip, 161);
            var walkOid = new ObjectIdentifier("1.3.6.1.2.1.25.3.2"); //hrDevice
            var varBindList = new List<Variable>();

            // At most two walk attempts, retrying only on the two timeout types; any other
            // exception ends with (null, null), which the caller turns into the sysObjectId
            // fallback. After two timeouts the method goes on with whatever the list holds,
            // possibly nothing.
            for (var failCount = 0; failCount < 2; failCount++)
            {
                try
                {
                    Messenger.Walk(VersionCode.V1, endPoint, new OctetString(community), walkOid, varBindList, timeoutInMilliseconds, WalkMode.WithinSubtree);
                }
                catch (System.TimeoutException e)
                {
                    Log.Error(
                        $"ResolvePrinterKey timeout number {failCount} of 2 {ip} GetDeviceIdAndDesc", e);
                    continue;
                }
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException e)
                {
                    Log.Error(
                        $"ResolvePrinterKey timeout number {failCount} of 2 {ip} GetDeviceIdAndDesc",
                        e);
                    continue;
                }
                catch (Exception e)
                {
                    Log.Error(
                        $"ResolvePrinterKey {ip} GetDeviceIdAndDesc",
                        e);
                    return new Tuple<ObjectIdentifier, string>(null, null);
                }
                // A walk that returns without throwing ends the retry loop.
                break;
            }

            // uint.MaxValue stays as the index when no printer row is found, so the index match
            // below normally finds nothing and the choice falls to row 1 or the first row.
            var mainHrDeviceIndex = uint.MaxValue;
            try
            {
                // Arc 10 of a walked id is the table column (ids look like
                // 1.3.6.1.2.1.25.3.2.1.<column>.<row>) and the last arc is the row. The first
                // column-2 entry whose OID value ends in 5 gives the row, e.g. id ...25.3.2.1.2.3
                // with value ...25.3.1.5 gives row 3; First throws when nothing matches, which the
                // catch logs.
                mainHrDeviceIndex =
                    varBindList.First(
                            variable =>
                                variable.Id.ToNumerical()[10] == 2 &&
                                variable.Data.TypeCode == SnmpType.ObjectIdentifier &&
                                ((ObjectIdentifier) variable.Data).ToNumerical().Last() == 5) //printer
                        .Id.ToNumerical().
                        Last();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            var hrDeviceTypes = varBindList
                .Where(variable => variable.Id.ToNumerical()[10] == 4).ToArray(); //hrDeviceType
            // Preference order: the printer row, else row 1, else the first column-4 entry walked,
            // else null.
            var mainHrDeviceType =
                hrDeviceTypes.FirstOrDefault(variable => variable.Id.ToNumerical().Last() == mainHrDeviceIndex) ??
                hrDeviceTypes.FirstOrDefault(variable => variable.Id.ToNumerical().Last() == 1) ??
                hrDeviceTypes.FirstOrDefault();

            // Column-3 entries are picked below in the same preference order as column 4.
            var hrDeviceDescrs = varBindList
                .Where(variable => variable.Id.ToNumerical()[10] == 3).ToArray(); //hrDeviceDescr
            var mainHrDeviceDescr =
                hrDeviceDescrs.FirstOrDefault(variable => variable.Id.ToNumerical().Last() == mainHrDeviceIndex) ??
                hrDeviceDescrs.FirstOrDefault(variable => variable.Id.ToNumerical().Last() == 1) ??
                hrDeviceDescrs.FirstOrDefault();

            // The column-4 value is kept only if it is an OID, else null; the column-3 value is
            // taken as text through ToString.
            return new Tuple<ObjectIdentifier, string>(mainHrDeviceType?.Data as ObjectIdentifier,
                mainHrDeviceDescr?.Data?.ToString());
        }
    }
}
