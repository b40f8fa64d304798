// Stand-in for AMP's SDK (ModuleShared): only what SevenDaysModule uses, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ModuleShared
{
    public class SettingStore
    {
    }

    public class SettingSectionStore
    {
    }

    public class WebMethodsBase
    {
    }

    public interface IApplicationWrapper
    {
        void Update();
        void Start();
        void Stop();
        void WriteLine(string line);
    }

    public static class SelectionSources
    {
        public static IEnumerable<string> IPSelectionSource(object context, IApplicationWrapper app)
        {
            var addresses = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString());
            return new[] { "0.0.0.0" }.Concat(addresses);
        }
    }

    [AttributeUsage(AttributeTargets.Enum)]
    public class WriteAsStringAttribute : Attribute
    {
    }

    public class WebSettingAttribute : Attribute
    {
        public WebSettingAttribute(string name, string description = "", bool hidden = false, string category = "", string inputType = "", string tag = "", bool readOnly = false, string placeholder = "", string units = "", bool enableHotConfig = false)
        {
        }
    }

    public class ProvisionSettingAttribute : Attribute
    {
        public ProvisionSettingAttribute(string name, string type, int defaultValue = 0)
        {
        }
    }

    public class StringSelectionSourceAttribute : Attribute
    {
        public StringSelectionSourceAttribute(Type type, string method)
        {
            Type = type;
            Method = method;
        }

        public Type Type { get; }
        public string Method { get; }
    }

    public class RelatedSettingAttribute : Attribute
    {
        public RelatedSettingAttribute(string setting)
        {
        }
    }

    public class ReservedPortRangeAttribute : Attribute
    {
        public ReservedPortRangeAttribute(int count)
        {
        }
    }

    public class StoreEncryptedAttribute : Attribute
    {
        public StoreEncryptedAttribute(bool encrypted)
        {
        }
    }

    public class EnumDisplayNameAttribute : Attribute
    {
        public EnumDisplayNameAttribute(string name)
        {
        }
    }

    public class JSONMethodAttribute : Attribute
    {
    }

    public class UserActionAttribute : Attribute
    {
        public UserActionAttribute(string name)
        {
        }
    }

    public class RequiresPermissionsAttribute : Attribute
    {
        public RequiresPermissionsAttribute(object permission)
        {
        }
    }
}
