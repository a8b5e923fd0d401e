// Does the host framework's part: registers the wheel's device type, creates a wheel from a serial
// number and runs its script actions, Home and then Position for each slot given.
using System;
using System.Collections.Generic;
using Thorlabs.MotionControl.DeviceManagerCLI;
using Thorlabs.MotionControl.DeviceManagerCLI.FunctionActors;
using Thorlabs.MotionControl.FilterWheelCLI;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("usage: dotnet run --project example -- SERIALNO [SLOT...]");
            return 1;
        }
        // DeviceFactory builds only types registered first; without this loop CreateDevice gives
        // null for every serial number and the program stops below.
        foreach (int typeID in FilterWheel.SupportedDevices())
        {
            DeviceFactory.RegisterDevice(typeID, FilterWheel.CreateDevice);
        }
        // The factory picks the type from the serial number's first two digits; the as cast also
        // gives null when that type builds some other device.
        FilterWheel wheel = DeviceFactory.CreateDevice(args[0]) as FilterWheel;
        if (wheel == null)
        {
            Console.WriteLine("No filter wheel answers to serial number " + args[0]);
            return 1;
        }
        // Failed moves reach the program only through this event, since the actions then return
        // command 0 instead of throwing.
        wheel.ExceptionUpdate += (sender, e) => Console.WriteLine("Error from device " + e.DeviceID + ": " + e.Exception.Message);

        foreach (KeyValuePair<string, FunctionActor> action in wheel.FunctionActors)
        {
            Console.WriteLine(action.Key + ": " + action.Value.LongDescription);
        }

        FunctionActor home = wheel.FunctionActors["Home"];
        // Invoke returns the move's command ID, or 0 when the move failed.
        Console.WriteLine("Home: command " + home.Invoke(home.CreateParameter(), null) + ", wheel at slot " + wheel.Position);

        FunctionActor position = wheel.FunctionActors["Position"];
        // The cast relies on the Position action having one definition, the integer slot
        // definition the tests check.
        FunctionParameterIntDefinition<ISetPositionFunction> slot = (FunctionParameterIntDefinition<ISetPositionFunction>)position.FunctionDefinitions[0];
        for (int i = 1; i < args.Length; i++)
        {
            FunctionParameters parameters = position.CreateParameter();
            slot.SetValue((ISetPositionFunction)parameters, Int32.Parse(args[i]));
            string details = "Position " + parameters.GetDetails(null) + ": ";
            // Slots outside the wheel's range of 1 to 8, such as 0 or 9, fail here and are skipped
            // without a move.
            if (!position.VerifyParameters(parameters))
            {
                Console.WriteLine(details + "rejected");
                continue;
            }
            Console.WriteLine(details + "command " + position.Invoke(parameters, null) + ", wheel at slot " + wheel.Position);
        }

        // With updateDevice true the settings go both to every action and to the wheel itself;
        // with false only the actions get them.
        wheel.SetSettings(new DeviceSettings(), true, false);
        wheel.Dispose();
        // This removes the types registered above and returns their prefixes, so CreateDevice for
        // this serial number would now give null.
        Console.WriteLine("Unregistered device types: " + String.Join(", ", FilterWheel.UnregisterDevice()));
        return 0;
    }
}
