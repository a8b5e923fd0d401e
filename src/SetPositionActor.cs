/*
 * Defines the scripted Position command for the filter wheel: a definition that bounds the slot
 * number, a parameter object that holds it, and the actor that runs it. CreateParameter supplies a
 * parameter object, and scripts fill it through PopulateFromCollection or the definition's
 * SetValue. VerifyParameters checks the value against the wheel's position limits. Invoke then
 * calls FilterWheel.SetPosition, which forwards to MoveTo. Invoke returns the command ID, or 0
 * when the device or parameters have the wrong type or the device throws a DeviceException.
 */
using System;
using System.Collections.Generic;
using Thorlabs.MotionControl.DeviceManagerCLI;
using Thorlabs.MotionControl.DeviceManagerCLI.FunctionActors;
using Thorlabs.MotionControl.GenericMotor;
using Thorlabs.MotionControl.GenericMotorCLI;
using Thorlabs.MotionControl.GenericMotorCLI.AdvancedMotor;
using Thorlabs.MotionControl.Tools.Common;

namespace Thorlabs.MotionControl.FilterWheelCLI
{
    class SetPositionFunction : FunctionParameterIntDefinition<ISetPositionFunction>
    {
        /// <summary>
        /// Exposes Position as a scripted integer bounded 1 to 8 with 1 as its default.
        /// </summary>
        public SetPositionFunction() : base("Position", "The Filter Position (1 - 8)", "", 1, 8, 1)
        {

        }

        public override int GetValue(ISetPositionFunction functionParameter)
        {
            // Casts between uint and int; slot values from 1 to 8 convert unchanged in both
            // directions.
            return (int)functionParameter.Position;
        }

        public override void SetValue(ISetPositionFunction functionParameter, int value)
        {
            functionParameter.Position = (uint)value;
        }
    }

    public interface ISetPositionFunction
    {
        uint Position { get; set; }
    }

    public class SetPositionFunctionParameters : FunctionParameters, ISetPositionFunction
    {
        /// <summary>
        /// Copy constructor used by Clone, so editing a clone leaves the source unchanged.
        /// </summary>
        public SetPositionFunctionParameters(SetPositionFunctionParameters functionParameters)
        {
            Position = functionParameters.Position;
        }

        public SetPositionFunctionParameters()
        {
            Position = 0;
        }

        public static bool Verify(FunctionParameters functionParameters, IGenericDeviceCLI device)
        {
            // Fails unless both casts succeed, then leaves the range check to the wheel's
            // MotorPositionLimits with the default PositionType; for example Position 3 passes
            // only if those limits accept 3.
            SetPositionFunctionParameters deviceParams = functionParameters as SetPositionFunctionParameters;
            FilterWheel motorDevice = device as FilterWheel;
            if ((deviceParams != null) && (motorDevice != null))
            {
                return motorDevice.MotorPositionLimits.IsValidPosition((int)deviceParams.Position, default(PositionType));
            }

            return false;
        }

        private uint _position;
        public virtual uint Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public override bool PopulateFromCollection(Dictionary<string, System.Object> parameters)
        {
            // A missing Position key reads as 0, and the method always reports success, so range
            // checking is left to Verify.
            Position = ReadParameter<uint>(parameters, "Position", 0);
            return true;
        }

        public override Dictionary<string, System.Object> CreateCollection()
        {
            Dictionary<string, System.Object> dic = new Dictionary<string, System.Object>();

            // Uses the same key that PopulateFromCollection reads, so a collection round-trips.
            dic.Add("Position", Position);

            return dic;
        }

        public override string GetDetails(Dictionary<string, string> units)
        {
            // Returns the bare slot number without consulting the units map.
            return _position.ToString();
        }

        public override FunctionParameters Clone()
        {
            return new SetPositionFunctionParameters(this);
        }
    }

    public class SetPositionActor : WaitableFunctionActor
    {
        public override string LongDescription
        {
            get
            {
                return "This function will move the Filter Wheel to the specified position.";
            }
        }

        public SetPositionActor(IGenericDeviceCLI device)
            : base(device, "Performs a Set Position command")
        {
            // Registers the single Position definition, which carries the argument's 1 to 8
            // bounds.
            List<FunctionParameterDefinition> actorFunctionDefinitions = new List<FunctionParameterDefinition>();
            actorFunctionDefinitions.Add(new SetPositionFunction());
            FunctionDefinitions = actorFunctionDefinitions;
        }

        public override UInt64 Invoke(FunctionParameters @params, Action<UInt64> callback)
        {
            FilterWheel motorDevice = _device as FilterWheel;
            SetPositionFunctionParameters functionParams = @params as SetPositionFunctionParameters;
            if ((motorDevice != null) && (functionParams != null))
            {
                // Logs the call together with its parameter collection; Int32.Parse throws
                // FormatException for a non-numeric serial number, and this runs before the try
                // block.
                ErrorLogger.RecordDiagnostic(Int32.Parse(motorDevice.SerialNo), "Invoke Action: ", Description, functionParams.CreateCollection());
                try
                {
                    // The command ID is kept in _commandID for the waitable base class as well as
                    // returned.
                    UInt64 commandID = motorDevice.SetPosition(functionParams.Position, callback);
                    _commandID = commandID;
                    return commandID;
                }
                catch (DeviceException ex)
                {
                    // Only DeviceException is caught here: it is logged, forwarded through the
                    // wheel's ForwardException, and reported as command ID 0.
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
            return new SetPositionFunctionParameters();
        }

        public override bool VerifyParameters(FunctionParameters @params)
        {
            return SetPositionFunctionParameters.Verify(@params, _device);
        }
    }
}
