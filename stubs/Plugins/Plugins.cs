// STAND-IN: the four device plug-ins, each a StandInDevicePlugin for its device type.
namespace TelteRo.Modules.PrintingModule
{
    public class PrintingPlugin : StandInDevicePlugin
    {
        public PrintingPlugin() : base("Printer")
        {
        }
    }
}

namespace TelteRo.Modules.KeyCutterModules
{
    public class KeyCutterPlugin : StandInDevicePlugin
    {
        public KeyCutterPlugin() : base("KeyCutter")
        {
        }
    }
}

namespace TelteRo.Modules.FiscalMachineModules
{
    public class FiscalMachinePlugin : StandInDevicePlugin
    {
        public FiscalMachinePlugin() : base("FiscalMachine")
        {
        }
    }
}

namespace TelteRo.Modules.CardReaderModules.Payworks
{
    public class PayworkPlugin : StandInDevicePlugin
    {
        public PayworkPlugin() : base("CardReader")
        {
        }
    }
}
