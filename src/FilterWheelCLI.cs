using System;
using System.Collections.Generic;
using Thorlabs.MotionControl.DeviceManagerCLI;
using Thorlabs.MotionControl.GenericMotorCLI;
using Thorlabs.MotionControl.GenericMotorCLI.AdvancedMotor;
using Thorlabs.MotionControl.GenericMotorCLI.ControlParameters;
using Thorlabs.MotionControl.GenericMotorCLI.Settings;
using Thorlabs.MotionControl.GenericMotorCLI.SimpleMotor;
using Thorlabs.MotionControl.Tools.Common;
using Thorlabs.MotionControl.DeviceManagerCLI.FunctionActors;
using Thorlabs.MotionControl.GenericMotor;
using Thorlabs.MotionControl.GenericMotorCLI.Exceptions;

namespace Thorlabs.MotionControl.FilterWheelCLI
{ 
    public class ManagedHelper
    {
        public ManagedHelper()
        {

        }
    }

    /// <summary>
    /// Homing takes no arguments; this type only marks a home action in a script.
    /// </summary>
    public class HomeFunctionParameters : FunctionParameters, IFunctionParameters
    {
        public HomeFunctionParameters()
        {
        }

        public static bool Verify(FunctionParameters functionParameters, IGenericDeviceCLI device)
        {
            HomeFunctionParameters deviceParams = functionParameters as HomeFunctionParameters;
            // Any home parameter object is accepted; the device is not consulted.
            return (deviceParams != null);
        }

        public override FunctionParameters Clone()
        {
            return new HomeFunctionParameters();
        }
    }

    public class HomeActor : WaitableFunctionActor
    {
        public override string LongDescription
        {
            get
            {
                return "This function will move the Filter Wheel to it's Home position.";
            }
        }

        public HomeActor(IGenericDeviceCLI device)
            : base(device, "Performs a Home command")
        {
        }

        /// <summary>
        /// Same result contract as SetPositionActor.Invoke: command ID on success, 0 on wrong
        /// device type or device error.
        /// </summary>
        public override UInt64 Invoke(FunctionParameters @params, Action<UInt64> callback)
        {
            FilterWheel motorDevice = _device as FilterWheel;
            if (motorDevice != null)
            {
                ErrorLogger.RecordDiagnostic(Int32.Parse(motorDevice.SerialNo), "Invoke Action: ", Description, null);
                try
                {
                    UInt64 commandID = motorDevice.Home(callback);
                    _commandID = commandID;
                    return commandID;
                }
                catch (DeviceException ex)
                {
                    ex.LogException();
                    motorDevice.ForwardException(this, new ExceptionUpdateEventArgs(ex.DeviceID, ex));
                    return 0;
                }
            }
            else
            { ErrorLogger.RecordDiagnostic(1040, "Invalid Device", null, null); }
            return 0;
        }

        public override FunctionParameters CreateParameter()
        {
            return new HomeFunctionParameters();
        }

        public override bool VerifyParameters(FunctionParameters @params)
        {
            return HomeFunctionParameters.Verify(@params, _device);
        }
    }

    public partial class FilterWheel : GenericSimpleMotorCLI
    {
        /// <summary>
        ///Device ID for the genuine Thorlabs APT hardware device
        /// </summary>
        public static readonly int DevicePrefix = FilterWheel_DevicePrefix();

        private class NativeStateMachinePtr : NativePointerBase
        {
            public NativeStateMachinePtr(IntPtr ptr) : base(ptr) { }
        }

        private NativeStateMachinePtr _pStateMachine;

        #region Initialisation

        /// <summary>
        /// The string keys are the action names scripts use to look actors up; renaming one breaks
        /// saved scripts that use it.
        /// </summary>
        private void BuildFunctionActorCollection()
        {
            _functionActorCollection = new FunctionActorCollection();

            _functionActorCollection.SetFunctionActor("Home", new HomeActor(this));
            _functionActorCollection.SetFunctionActor("Position", new SetPositionActor(this));
            _functionActorCollection.SetFunctionActor("Wait", new WaitActor(this));
            _functionActorCollection.SetFunctionActor("NameTag", new NameTagActor(this));
            _functionActorCollection.SetFunctionActor("Repeat", new RepeatActor(this));
        }

        /// <summary>
        /// Protected so instances come only from CreateFilterWheel, which also initialises the
        /// device.
        /// </summary>
        protected FilterWheel()
        {
            BuildFunctionActorCollection();
        }

        /// <summary>
        /// The device type ID; a wheel's serial number starts with it.
        /// </summary>
        private static int FilterWheel_DevicePrefix()
        {
            return 47;
        }

        #region Static functions

        /// <summary>
        /// A filter wheel answers to one device type ID, DevicePrefix.
        /// </summary>
        public static List<int> SupportedDevices() 
        {
            List<int> devices = new List<int>();
            devices.Add(DevicePrefix);
            return devices;
        }

        /// <summary>
        /// Unregisters each supported device ID from the device factory.
        /// </summary>
        /// <returns>List of Device IDs supported.</returns>
        public static List<int> UnregisterDevice() 
        {
            // Uses the same list as registration so every type ID added is also removed.
            List<int> devices = SupportedDevices();
            foreach (int device in devices)
            {
                DeviceFactory.UnregisterDevice(device);
            }
            return devices;
        }

        /// <summary>
        /// typeID is ignored because only one device type is supported.
        /// </summary>
        public static IGenericCoreDeviceCLI CreateDevice(Int32 typeID, string serialNo) { return CreateFilterWheel(serialNo); }
        public static IGenericCoreDeviceCLI CreateDevice(string serialNo) { return CreateFilterWheel(serialNo); }

        /// <summary>
        /// Create a c# based instance of the device and initialise its variables, from its serial number
        /// </summary>
        /// <param name="serialNo">Serial Number of the Object in string notation - This allows more freedom of implementations of how we hold the serial number as a unique identifier</param>
        /// <returns>A C# based object which refers to the unmanaged structure</returns>
        public static FilterWheel CreateFilterWheel(string serialNo)
        {
            // The device stays unusable until InitializeDevice has bound it to the serial number.
            FilterWheel motorInstance = new FilterWheel();
            motorInstance.InitializeDevice(serialNo);
            return motorInstance;
        }//Create

        #endregion Static functions

        /// <summary>
        /// Moves the wheel to the given filter slot.
        /// </summary>
        /// <returns>The command ID of the move.</returns>
        public UInt64 SetPosition(uint position, Action<UInt64> callback)
        {
            return MoveTo(position, callback);
        }

        #endregion  Initialisation

        #region Settings
        /// <summary>
        /// Passes new settings to every actor, optionally for one settings section only.
        /// </summary>
        public override void UpdateActors(DeviceSettings deviceSettings, DeviceSettingsSectionIDs? settingsID)
        {
            _functionActorCollection.UpdateSettings(deviceSettings, settingsID);
        }

        /// <summary>
        /// Update the device with values from the device settings object.  Optionally update the internal parameter objects.
        /// </summary>
        /// <param name="deviceSettings">The value to be used to update the device.</param>
        /// <param name="updateDevice">set to true to apply the values to the device.</param>
        /// <param name="persist">settings to be saved to permanent memory</param>
        /// <exception cref="DeviceSettingsException">Unable to update device.</exception>
        public override void SetSettings(DeviceSettings deviceSettings, bool updateDevice, bool persist)
        {
            // A null section ID passes every settings section to the actors.
            // Actors are refreshed even when updateDevice is false, so script defaults can follow
            // settings that are never written to hardware.
            _functionActorCollection.UpdateSettings(deviceSettings, null);
            if (updateDevice)
            {
                base.SetSettings(deviceSettings, persist);
            }
        }
        #endregion Settings

        #region IDisposable Members

        /// <summary>
        /// Disposes the object, performing any shut down and clean up required.
        /// </summary>
        /// <param name="disposing">true if called from Dispose, false if called from the finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            // Both branches end in base.Dispose; the finally keeps that call running even if
            // managed cleanup added to the try throws.
            if (disposing)
            {
                try
                {
                    //no managed resources to dispose.
                }
                finally
                {
                    //Free own state (unmanaged objects)
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

        #endregion

    }
}
