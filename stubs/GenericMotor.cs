// Stand-in for the host framework's generic motor and for the filter wheel itself, which can't be
// had here: a simulated wheel whose moves end at once. Only the members that src/ and the example call.
using System;
using Thorlabs.MotionControl.DeviceManagerCLI;
using Thorlabs.MotionControl.DeviceManagerCLI.FunctionActors;
using Thorlabs.MotionControl.GenericMotor;
using Thorlabs.MotionControl.GenericMotorCLI.Settings;

namespace Thorlabs.MotionControl.GenericMotor
{
    public enum PositionType
    {
        Absolute
    }
}

namespace Thorlabs.MotionControl.GenericMotorCLI.Settings
{
    public class MotorPositionLimits
    {
        public MotorPositionLimits(int minimum, int maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public int Minimum { get; private set; }
        public int Maximum { get; private set; }

        public bool IsValidPosition(int position, PositionType type)
        {
            return (Minimum <= position) && (position <= Maximum);
        }
    }
}

namespace Thorlabs.MotionControl.GenericMotorCLI.AdvancedMotor { }
namespace Thorlabs.MotionControl.GenericMotorCLI.ControlParameters { }
namespace Thorlabs.MotionControl.GenericMotorCLI.Exceptions { }

namespace Thorlabs.MotionControl.GenericMotorCLI
{
    public abstract class GenericMotorCLI : IGenericDeviceCLI, IDisposable
    {
        private bool _connected;
        private UInt64 _lastCommandID;

        protected FunctionActorCollection _functionActorCollection;

        public FunctionActorCollection FunctionActors
        {
            get { return _functionActorCollection; }
        }

        public string SerialNo { get; private set; }
        public decimal Position { get; private set; }
        public MotorPositionLimits MotorPositionLimits { get; private set; }
        public DeviceSettings DeviceSettings { get; private set; }

        public event EventHandler<ExceptionUpdateEventArgs> ExceptionUpdate;

        protected void InitializeDevice(string serialNo)
        {
            SerialNo = serialNo;
            _connected = true;
            MotorPositionLimits = new MotorPositionLimits(1, 8);
        }

        /// <returns>The command ID of the move, never 0.</returns>
        /// <exception cref="DeviceException">The wheel is not connected or the slot is outside its limits.</exception>
        public UInt64 MoveTo(decimal position, Action<UInt64> callback)
        {
            if (!_connected)
            {
                throw new DeviceException(SerialNo, "The device is not connected");
            }
            if ((position < MotorPositionLimits.Minimum) || (position > MotorPositionLimits.Maximum))
            {
                throw new DeviceException(SerialNo, "Position " + position + " is outside the device's limits");
            }
            Position = position;
            UInt64 commandID = ++_lastCommandID;
            // The stub sets the position and runs the callback before MoveTo returns, so every
            // move is already finished; in Kinesis the call only starts the move, and the callback
            // comes later, when the device reports it complete.
            if (callback != null)
            {
                callback(commandID);
            }
            return commandID;
        }

        public UInt64 Home(Action<UInt64> callback)
        {
            return MoveTo(MotorPositionLimits.Minimum, callback);
        }

        public abstract void UpdateActors(DeviceSettings deviceSettings, DeviceSettingsSectionIDs? settingsID);

        public abstract void SetSettings(DeviceSettings deviceSettings, bool updateDevice, bool persist);

        /// <summary>
        /// Applies the settings to the wheel; the simulated wheel has no permanent memory to persist to.
        /// </summary>
        public void SetSettings(DeviceSettings deviceSettings, bool persist)
        {
            DeviceSettings = deviceSettings;
        }

        public void ForwardException(object sender, ExceptionUpdateEventArgs e)
        {
            if (ExceptionUpdate != null)
            {
                ExceptionUpdate(sender, e);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            _connected = false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

namespace Thorlabs.MotionControl.GenericMotorCLI.SimpleMotor
{
    public abstract class GenericSimpleMotorCLI : GenericMotorCLI
    {
    }
}
