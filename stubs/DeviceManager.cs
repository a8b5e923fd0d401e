// Stand-in for the host framework's device manager, script actors and diagnostics log, which
// can't be had here: only the members that src/ and the example call, doing plain in-memory work.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Thorlabs.MotionControl.DeviceManagerCLI
{
    public interface IGenericCoreDeviceCLI
    {
    }

    public interface IGenericDeviceCLI : IGenericCoreDeviceCLI
    {
    }

    /// <summary>
    /// The settings object that the host hands a device.
    /// </summary>
    public class DeviceSettings
    {
    }

    public enum DeviceSettingsSectionIDs
    {
        Motor,
        Limits
    }

    public class DeviceException : Exception
    {
        public DeviceException(string deviceID, string message) : base(message)
        {
            DeviceID = deviceID;
        }

        public string DeviceID { get; private set; }

        public void LogException()
        {
            Console.WriteLine("Device " + DeviceID + ": " + Message);
        }
    }

    public class ExceptionUpdateEventArgs : EventArgs
    {
        public ExceptionUpdateEventArgs(string deviceID, Exception exception)
        {
            DeviceID = deviceID;
            Exception = exception;
        }

        public string DeviceID { get; private set; }
        public Exception Exception { get; private set; }
    }

    /// <summary>
    /// Makes devices from serial numbers, whose first two digits give the device type ID.
    /// </summary>
    public static class DeviceFactory
    {
        private static readonly Dictionary<int, Func<int, string, IGenericCoreDeviceCLI>> _createDevice = new Dictionary<int, Func<int, string, IGenericCoreDeviceCLI>>();

        public static void RegisterDevice(int typeID, Func<int, string, IGenericCoreDeviceCLI> createDevice)
        {
            _createDevice[typeID] = createDevice;
        }

        public static void UnregisterDevice(int typeID)
        {
            _createDevice.Remove(typeID);
        }

        /// <returns>The new device, or null where no device type is registered for the serial number.</returns>
        public static IGenericCoreDeviceCLI CreateDevice(string serialNo)
        {
            int typeID;
            Func<int, string, IGenericCoreDeviceCLI> createDevice;
            if ((serialNo.Length >= 2) && Int32.TryParse(serialNo.Substring(0, 2), out typeID) && _createDevice.TryGetValue(typeID, out createDevice))
            {
                return createDevice(typeID, serialNo);
            }
            return null;
        }
    }
}

namespace Thorlabs.MotionControl.DeviceManagerCLI.FunctionActors
{
    public interface IFunctionParameters
    {
    }

    /// <summary>
    /// The parameters of one script step; the virtual members answer as a step with no parameters.
    /// </summary>
    public abstract class FunctionParameters : IFunctionParameters
    {
        public virtual bool PopulateFromCollection(Dictionary<string, object> parameters)
        {
            return true;
        }

        public virtual Dictionary<string, object> CreateCollection()
        {
            return new Dictionary<string, object>();
        }

        public virtual string GetDetails(Dictionary<string, string> units)
        {
            return "";
        }

        public abstract FunctionParameters Clone();

        protected static T ReadParameter<T>(Dictionary<string, object> parameters, string name, T defaultValue)
        {
            object value;
            if (parameters.TryGetValue(name, out value))
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            return defaultValue;
        }
    }

    public abstract class FunctionParameterDefinition
    {
        protected FunctionParameterDefinition(string name, string description, string units)
        {
            Name = name;
            Description = description;
            Units = units;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Units { get; private set; }
    }

    /// <summary>
    /// An integer parameter that the host's editor offers from minimum to maximum in steps.
    /// </summary>
    public abstract class FunctionParameterIntDefinition<T> : FunctionParameterDefinition
    {
        protected FunctionParameterIntDefinition(string name, string description, string units, int minimum, int maximum, int step)
            : base(name, description, units)
        {
            Minimum = minimum;
            Maximum = maximum;
            Step = step;
        }

        public int Minimum { get; private set; }
        public int Maximum { get; private set; }
        public int Step { get; private set; }

        public abstract int GetValue(T functionParameter);
        public abstract void SetValue(T functionParameter, int value);
    }

    /// <summary>
    /// One script step of a device; the virtual members answer as a step that takes no parameters
    /// and sends no command.
    /// </summary>
    public abstract class FunctionActor
    {
        protected IGenericDeviceCLI _device;

        protected FunctionActor(IGenericDeviceCLI device, string description)
        {
            _device = device;
            Description = description;
            FunctionDefinitions = new List<FunctionParameterDefinition>();
        }

        public string Description { get; private set; }

        public virtual string LongDescription
        {
            get { return Description; }
        }

        public List<FunctionParameterDefinition> FunctionDefinitions { get; protected set; }

        public DeviceSettings Settings { get; private set; }

        public virtual void UpdateSettings(DeviceSettings deviceSettings, DeviceSettingsSectionIDs? settingsID)
        {
            Settings = deviceSettings;
        }

        public virtual UInt64 Invoke(FunctionParameters @params, Action<UInt64> callback)
        {
            return 0;
        }

        public virtual FunctionParameters CreateParameter()
        {
            return null;
        }

        public virtual bool VerifyParameters(FunctionParameters @params)
        {
            return true;
        }
    }

    public abstract class WaitableFunctionActor : FunctionActor
    {
        protected UInt64 _commandID;

        protected WaitableFunctionActor(IGenericDeviceCLI device, string description)
            : base(device, description)
        {
        }
    }

    public class WaitActor : FunctionActor
    {
        public WaitActor(IGenericDeviceCLI device) : base(device, "Waits before the next step")
        {
        }
    }

    public class NameTagActor : FunctionActor
    {
        public NameTagActor(IGenericDeviceCLI device) : base(device, "Marks a place in the script")
        {
        }
    }

    public class RepeatActor : FunctionActor
    {
        public RepeatActor(IGenericDeviceCLI device) : base(device, "Repeats earlier steps")
        {
        }
    }

    /// <summary>
    /// A device's script steps by name, in the order they were set.
    /// </summary>
    public class FunctionActorCollection : Dictionary<string, FunctionActor>
    {
        public void SetFunctionActor(string name, FunctionActor actor)
        {
            this[name] = actor;
        }

        public void UpdateSettings(DeviceSettings deviceSettings, DeviceSettingsSectionIDs? settingsID)
        {
            foreach (FunctionActor actor in Values)
            {
                actor.UpdateSettings(deviceSettings, settingsID);
            }
        }
    }
}

namespace Thorlabs.MotionControl.Tools.Common
{
    public static class ErrorLogger
    {
        public static void RecordDiagnostic(int deviceID, string message, string details, Dictionary<string, object> parameters)
        {
            string line = deviceID + ": " + message + details;
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    line += " " + parameter.Key + "=" + parameter.Value;
                }
            }
            Console.WriteLine(line);
        }
    }
}
