/*
 * Exercises the filter wheel against the stub host: registration with the static factory, the Home
 * and Position script actions, editing and saving slot parameters, how settings reach the actions,
 * and the native pointer wrappers. Only the first test goes through DeviceFactory, and it
 * unregisters its types again. The others build a wheel directly with CreateFilterWheel. A failed
 * action returns command 0 rather than throwing, so failures are checked through the
 * ExceptionUpdate event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Thorlabs.MotionControl.DeviceManagerCLI;
using Thorlabs.MotionControl.DeviceManagerCLI.FunctionActors;
using Thorlabs.MotionControl.FilterWheelCLI;
using Xunit;

// One class, so that xunit runs these one at a time around the static DeviceFactory.
public class FilterWheelTests
{
    /// <summary>
    /// The serial number begins with the wheel's prefix, so the factory's two-digit lookup finds
    /// the registered type; the remaining digits are arbitrary.
    /// </summary>
    static readonly string SerialNo = FilterWheel.DevicePrefix + "000001";

    /// <summary>
    /// Thin subclasses, so that each wrapper base can be built around a chosen pointer.
    /// </summary>
    class Pointer : NativePointerBase
    {
        public Pointer(IntPtr ptr) : base(ptr) { }
    }

    class Resource : NativeResourceBase
    {
        public Resource(IntPtr ptr) : base(ptr) { }
    }

    [Fact]
    public void RegistrationCreatesTheWheelWithItsActionsUntilUnregistered()
    {
        foreach (int typeID in FilterWheel.SupportedDevices())
        {
            DeviceFactory.RegisterDevice(typeID, FilterWheel.CreateDevice);
        }
        FilterWheel wheel = Assert.IsType<FilterWheel>(DeviceFactory.CreateDevice(SerialNo));
        Assert.Equal(SerialNo, wheel.SerialNo);
        // This pins the order in which the wheel sets its actions, as well as their names.
        Assert.Equal(new[] { "Home", "Position", "Wait", "NameTag", "Repeat" }, wheel.FunctionActors.Keys);

        // Unregistering returns the removed prefix, and afterwards the factory no longer knows the
        // serial number.
        Assert.Equal(new[] { FilterWheel.DevicePrefix }, FilterWheel.UnregisterDevice());
        Assert.Null(DeviceFactory.CreateDevice(SerialNo));
    }

    [Fact]
    public void HomeActionHomesTheWheelAndReportsFailures()
    {
        FilterWheel wheel = FilterWheel.CreateFilterWheel(SerialNo);
        FunctionActor home = wheel.FunctionActors["Home"];
        Assert.True(home.VerifyParameters(home.CreateParameter()));
        // Home rejects a parameter object of another action's type.
        Assert.False(home.VerifyParameters(new SetPositionFunctionParameters()));

        // The wheel starts at slot 4, so the move to slot 1 shows that homing ran.
        wheel.SetPosition(4, null);
        UInt64 called = 0;
        UInt64 commandID = home.Invoke(home.CreateParameter(), id => called = id);
        Assert.NotEqual(0UL, commandID);
        Assert.Equal(called, commandID);
        Assert.Equal(1m, wheel.Position);

        ExceptionUpdateEventArgs forwarded = null;
        wheel.ExceptionUpdate += (sender, e) => forwarded = e;
        wheel.Dispose();
        // After Dispose the stub wheel is disconnected, so MoveTo throws; the action forwards the
        // DeviceException through ExceptionUpdate and returns 0.
        Assert.Equal(0UL, home.Invoke(home.CreateParameter(), null));
        Assert.IsType<DeviceException>(forwarded.Exception);

        // A Home action with no device returns 0 rather than throwing.
        Assert.Equal(0UL, new HomeActor(null).Invoke(new HomeFunctionParameters(), null));
    }

    [Fact]
    public void PositionActionMovesTheWheelOnlyToItsSlots()
    {
        FilterWheel wheel = FilterWheel.CreateFilterWheel(SerialNo);
        FunctionActor position = wheel.FunctionActors["Position"];
        SetPositionFunctionParameters parameters = (SetPositionFunctionParameters)position.CreateParameter();
        // New parameters hold slot 0, below slot 1; 9 is above slot 8; 5 lies inside the range.
        Assert.False(position.VerifyParameters(parameters));
        parameters.Position = 9;
        Assert.False(position.VerifyParameters(parameters));
        parameters.Position = 5;
        Assert.True(position.VerifyParameters(parameters));

        UInt64 called = 0;
        UInt64 commandID = position.Invoke(parameters, id => called = id);
        Assert.NotEqual(0UL, commandID);
        Assert.Equal(called, commandID);
        Assert.Equal(5m, wheel.Position);

        ExceptionUpdateEventArgs forwarded = null;
        wheel.ExceptionUpdate += (sender, e) => forwarded = e;
        parameters.Position = 9;
        // The wheel refuses slot 9, so Invoke returns 0, the event carries the wheel's serial
        // number, and the wheel stays at slot 5.
        Assert.Equal(0UL, position.Invoke(parameters, null));
        Assert.Equal(SerialNo, forwarded.DeviceID);
        Assert.Equal(5m, wheel.Position);
    }

    [Fact]
    public void PositionParametersAreEditedAndSaved()
    {
        FunctionActor position = FilterWheel.CreateFilterWheel(SerialNo).FunctionActors["Position"];
        var definition = Assert.IsAssignableFrom<FunctionParameterIntDefinition<ISetPositionFunction>>(Assert.Single(position.FunctionDefinitions));
        Assert.Equal(("Position", 1, 8, 1), (definition.Name, definition.Minimum, definition.Maximum, definition.Step));
        SetPositionFunctionParameters parameters = (SetPositionFunctionParameters)position.CreateParameter();
        definition.SetValue(parameters, 6);
        Assert.Equal(6, definition.GetValue(parameters));

        SetPositionFunctionParameters restored = new SetPositionFunctionParameters();
        // A saved collection restores slot 6; an empty collection is still accepted and leaves the
        // slot at its default of 0.
        Assert.True(restored.PopulateFromCollection(parameters.CreateCollection()));
        Assert.Equal(6u, restored.Position);
        Assert.True(restored.PopulateFromCollection(new Dictionary<string, object>()));
        Assert.Equal(0u, restored.Position);

        // Changing the clone to slot 2 leaves the original at 6, so the copy shares no state with
        // it.
        SetPositionFunctionParameters copy = (SetPositionFunctionParameters)parameters.Clone();
        Assert.Equal(6u, copy.Position);
        copy.Position = 2;
        Assert.Equal(6u, parameters.Position);
        Assert.Equal("6", parameters.GetDetails(null));
    }

    [Fact]
    public void SettingsReachEveryActorAndTheWheelOnlyWhenAsked()
    {
        FilterWheel wheel = FilterWheel.CreateFilterWheel(SerialNo);
        DeviceSettings settings = new DeviceSettings();
        // With updateDevice false every action gets the settings, but the wheel's own
        // DeviceSettings stays null until the call with true.
        wheel.SetSettings(settings, false, false);
        Assert.All(wheel.FunctionActors.Values, actor => Assert.Same(settings, actor.Settings));
        Assert.Null(wheel.DeviceSettings);
        wheel.SetSettings(settings, true, false);
        Assert.Same(settings, wheel.DeviceSettings);

        DeviceSettings section = new DeviceSettings();
        // UpdateActors hands the new section to every action whatever section ID is given.
        wheel.UpdateActors(section, DeviceSettingsSectionIDs.Limits);
        Assert.All(wheel.FunctionActors.Values, actor => Assert.Same(section, actor.Settings));
    }

    [Fact]
    public void NativeWrappersTellValidPointersAndReleaseThem()
    {
        // Both wrapper kinds run the same checks through the shared interface.
        foreach (Func<IntPtr, INativeObjectWrapper> wrap in new Func<IntPtr, INativeObjectWrapper>[] { ptr => new Pointer(ptr), ptr => new Resource(ptr) })
        {
            Assert.False(wrap(IntPtr.Zero).IsValid());
            // A non-zero pointer to eight zero bytes still counts as invalid, while one to eight
            // bytes with all bits set counts as valid.
            IntPtr zeros = Marshal.AllocHGlobal(8);
            Marshal.WriteInt64(zeros, 0);
            INativeObjectWrapper invalid = wrap(zeros);
            Assert.False(invalid.IsValid());
            ((IDisposable)invalid).Dispose();

            IntPtr ones = Marshal.AllocHGlobal(8);
            Marshal.WriteInt64(ones, -1);
            INativeObjectWrapper valid = wrap(ones);
            Assert.True(valid.IsValid());
            ((IDisposable)valid).Dispose();
            // After Dispose the wrapper reports a zero pointer and is no longer valid.
            Assert.Equal(IntPtr.Zero, valid.GetIntPtr());
            Assert.False(valid.IsValid());
        }
    }
}
