/*
 * Opens the scanner, prints the device model, OS version and reader type, enables all symbologies
 * and registers OnBarcode, then starts scans until one delivers nothing and closes the scanner.
 * OnBarcode and Main share the delivered flag, which is how Main learns whether the last scan
 * produced a barcode.
 */
using System;

namespace TORRADOR.Barcode
{
    public class Program
    {
        private static Wrapper.pCallBackWithType callback = OnBarcode;
        private static bool delivered;

        private static void OnBarcode(Wrapper.DS_BARCODE_WITH_TYPE data)
        {
            delivered = true;
            Console.WriteLine(data.enSymbology + " " + data.strBarcode);
        }

        public static int Main()
        {
            Wrapper.MB_RESULT result = Wrapper.DSBarcodeOpen();
            if (result != Wrapper.MB_RESULT.MBRES_SUCCESS)
            {
                Console.WriteLine(result);
                return 1;
            }

            Wrapper.PDA_MODEL model = Wrapper.PDA_MODEL.UNKNOWN_MODEL;
            Wrapper.OS_VERSION version = Wrapper.OS_VERSION.UNKNOWN_VERSION;
            Wrapper.BARCODE_READER_TYPE reader = Wrapper.BARCODE_READER_TYPE.UNKNOWN_READER_TYPE;
            Wrapper.DSBarcodeGetPDAModel(ref model);
            Wrapper.DSBarcodeGetOSVersion(ref version);
            Wrapper.DSBarcodeGetBarcodeModuleType(ref reader);
            Console.WriteLine(model + " " + version + " " + reader);

            Wrapper.DSBarcodeSetSymbologyAllEnable();
            Wrapper.DSBarcodeSetCallbackWithType(callback);
            do
            {
                // Cleared before each start so the loop repeats only if OnBarcode set it again
                // during this DSBarcodeScanStart call.
                delivered = false;
                Wrapper.DSBarcodeScanStart();
            } while (delivered);
            Wrapper.DSBarcodeClose();
            return 0;
        }
    }
}
