/*
 * Defines the managed binding to the native barcode library DS_BarcodeWrapper.dll: result codes,
 * device, OS and reader identification enums, scan-key and key-option structs, the symbology list,
 * callback delegates and the extern entry points. Every extern returns MB_RESULT, so callers check
 * that value instead of catching exceptions. Decoded barcodes reach managed code either through a
 * registered delegate that receives a struct, or through a window message whose wParam and lParam
 * are read by the last two members. Enum values and struct field order must stay in step with the
 * native library, because they are marshalled as raw integers and sequential layouts.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TORRADOR.Barcode
{
    public class Wrapper
    {

        /// <summary>
        /// Marshalled as the native int return value. Success is 1, not 0, so a test such as result
        /// == 0 reads every call as failed. All error codes are negative.
        /// </summary>
        public enum MB_RESULT
        {
            MBRES_SUCCESS = 1,
            MBRES_ERR = -(1),
            MBRES_ERR_PARAMETER = -(2),
            MBRES_ERR_NOT_PREVIEWING = -(3),
            MBRES_ERR_NOT_PREVIEWPAUSE = -(4),
            MBRES_ERR_PREVIEWING = -(5),
            MBRES_ERR_OPENED = -(6),
            MBRES_ERR_NOTOPENED = -(7),
            MBRES_ERR_OEMOPENFAIL = -(8),
            MBRES_ERR_OEMCLOSEFAIL = -(9),
            MBRES_ERR_USING_CAMERA = -(10),
            MBRES_ERR_CAMERARESPONSEFAIL = -(11),
            MBRES_ERR_LACK_MEMORY = -(12),
            MBRES_ERR_NOT_SUPPORT = -(13),
            MBRES_ERR_DRIVER_NOT_LOAD = -(50),
            MBRES_ERR_IOCTL = -(51),
            MBRES_ERR_ATTACH_SCANNER = -(52),
            MBRES_ERR_ON_DECORDING = -(53),
            MBRES_ERR_ON_CAPTURE = -(54),
            MBRES_ERR_NOT_SUPPROT_SYMBOLOGY = -(55)
        }

        /// <summary>
        /// Implicit values 0 and 1 choose which outcome, failed or successful scan, a sound setting
        /// or sound path applies to.
        /// </summary>
        public enum SCAN_RESULT
        {
            SCAN_FAIL,
            SCAN_SUCCESS
        }

        /// <summary>
        /// Implicit values 0 to 3 in declaration order. Reordering the members would change what
        /// the native side receives.
        /// </summary>
        public enum SND_TYPE
        {
            MUTE,
            SND,
            VIB,
            SNDANDVIB
        }

        public enum PDA_MODEL
        {
            UNKNOWN_MODEL = 0,
            DS3 = 1,
            DS31 = 2,
            DS7 = 3,
            DS5 = 4
        }

        public enum OS_VERSION
        {
            UNKNOWN_VERSION = 0,
            CE_5 = 1,
            CE_6 = 2,
            WM_65 = 3
        }

        /// <summary>
        /// Unlike the other identification enums, the unknown case here is -1 rather than 0. A
        /// zero-initialized variable therefore reads as SE955, not as unknown.
        /// </summary>
        public enum BARCODE_READER_TYPE
        {
            UNKNOWN_READER_TYPE = -1,
            SE955 = 0,
            IT5300 = 1,
            N5600 = 2,
            SE4500 = 3,
            N4313 = 4,
            SE4750 = 5
        };


        public struct DS_BARCODE
        {
            /// <summary>
            /// LPTStr marshals the field as a pointer to a null-terminated platform character
            /// string. The native struct holds a pointer, not an inline buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.LPTStr)]
            public string strBarcode;
        }

        /// <summary>
        /// Each bool field in a marshalled struct defaults to a 4-byte Win32 BOOL. The native
        /// struct must use that size and this field order.
        /// </summary>
        public struct DS3_DS5_SCANKEY
        {
            public bool bLeft;
            public bool bRight;
            public bool bMiddle;
            public bool bTrigger;
        }

        public struct DS7_SCANKEY
        {
            public bool bRightUp;
            public bool bRightDown;
            public bool bLeftUp;
            public bool bLeftDown;
            public bool bNaviUp;
            public bool bNaviDown;
            public bool bNaviLeft;
            public bool bNaviRight;
        }

        public struct DS3_DS5_KEY_OPTION
        {
            public KEY_OPTION enLeft;
            public KEY_OPTION enRight;
            public KEY_OPTION enMiddle;
            public KEY_OPTION enTrigger;
        }

        public struct DS7_KEY_OPTION
        {
            public KEY_OPTION enRightUp;
            public KEY_OPTION enRightDown;
            public KEY_OPTION enLeftUp;
            public KEY_OPTION enLeftDown;
            public KEY_OPTION enNaviUp;
            public KEY_OPTION enNaviDown;
            public KEY_OPTION enNaviLeft;
            public KEY_OPTION enNaviRight;
        }

        /// <summary>
        /// Field order and the two int sizes define the layout shared with native code, both alone
        /// and inside the DS3 and DS7 option structs.
        /// </summary>
        public struct KEY_OPTION
        {
            public int nCodePage;
            public int nKeyOption;
        }

        /// <summary>
        /// Only AustraliaPost has an explicit value and every later member counts up from it, so
        /// Aztec is 1 and Code128 is 9. Inserting or reordering a member shifts every later number
        /// and breaks the match with native values.
        /// </summary>
        public enum SYMBOLOGY
        {
            UNKNOWN_TYPE = -1,
            AustraliaPost = 0,
            Aztec,
            BooklandEAN,
            BPO,
            CanadaPost,
            ChinaPost,
            Codabar,
            Codablock,
            Code11,
            Code128,
            Code128Emultion,
            Code16k,
            Code32,
            Code32_PARAF,
            Code39,
            Code49,
            Code93,
            Composite_CCAB,
            Composite_CCC,
            Composite_TLC39,
            CompositeCode,
            CouponCode,
            DataMatrix,
            Discrete2of5,
            DutchPost,
            EAN128,
            EAN13,
            EAN13_2Supps,
            EAN13_5Supps,
            EAN8,
            GS1_128,
            GS1_Databar14,
            GS1_DATABAR_Expanded,
            GS1_DATABAR_Limited,
            GS1_DATABAR_OMNIDIRECTIONAL,
            HANXIN,
            IDTag,
            Interleaved2of5,
            ISBT128,
            JapanPost,
            KoreanPost,
            Matrix2of5,
            MaxiCode,
            MESA,
            MicroPDF,
            MicroQR,
            MSI,
            OCR,
            NetherlandKIX,
            Mx25,
            NEC2OF5,
            PDF417,
            Planet,
            Plessey,
            PosiCode,
            Postals,
            Postnet,
            QR,
            RSS,
            RSS14,
            RSSExpanded,
            RSSLimited,
            Straight2of5,
            Straight2of5_IATA,
            Straight2of5_Industrial,
            Telepen,
            TriopticCode39,
            TLC39,
            UKPostal,
            UPCA,
            UPCA_2Supps,
            UPCA_5Supps,
            UPCE0,
            UPCE0_2Supps,
            UPCE0_5Supps,
            UPCE1,
            UPCE1_2Supps,
            UPCE1_5Supps,
            UPUFICS,
            US_Postal1,
            US_Postnet,
            USPlanet,
            USPSS4CB
        }

        /// <summary>
        /// The symbology comes first, then the string pointer. Native code fills this layout when
        /// it invokes pCallBackWithType.
        /// </summary>
        public struct DS_BARCODE_WITH_TYPE
        {
            public SYMBOLOGY enSymbology;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string strBarcode;
        };

        /// <summary>
        /// A delegate handed to native code must stay referenced from managed code for as long as
        /// the native side may call it. Otherwise the garbage collector can reclaim it and the
        /// native call will fail.
        /// </summary>
        public delegate void pCallBack(DS_BARCODE DecordingData);
        public delegate void pCallBackWithType(DS_BARCODE_WITH_TYPE DecordingData);

        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeOpen();
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeClose();
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeSetWindow(IntPtr hWnd);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeSetCallback(pCallBack callback);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeSetCallbackWithType(pCallBackWithType callback);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeScanStart();

        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeScanStop();
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeSetTimeOut(Int32 nTimeout);
        /// <summary>
        /// The native side writes the current timeout through the ref pointer. The value the caller
        /// passes in is overwritten when the call succeeds.
        /// </summary>
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeGetTimeOut(ref Int32 nTimeout);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeSetSoundType(SCAN_RESULT enResult, SND_TYPE enType);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeGetSoundType(ref SCAN_RESULT enResult, ref SND_TYPE enType);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeSetSoundPath(SCAN_RESULT enResult, String strPath);
        /// <summary>
        /// Native code writes into the StringBuilder's buffer, but no length is passed. Give the
        /// builder enough capacity before the call, or a long path can overflow it.
        /// </summary>
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeGetSoundPath(SCAN_RESULT enResult, StringBuilder strPath);
        /// <summary>
        /// Passed by value, so the native side receives a copy of the four BOOL flags. The Get
        /// counterpart uses ref to fill a caller-supplied struct.
        /// </summary>
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeSetDS3ScanKey(DS3_DS5_SCANKEY stDS3Key);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeGetDS3ScanKey(ref DS3_DS5_SCANKEY stDS3Key);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeSetDS7ScanKey(DS7_SCANKEY stDS7Key);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeGetDS7ScanKey(ref DS7_SCANKEY stDS7Key);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeSetEnable(bool bEnable);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeGetDS3Keyoptions(ref DS3_DS5_KEY_OPTION pstOption);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeSetDS3Keyoptions(DS3_DS5_KEY_OPTION stOption);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeGetDS7Keyoptions(ref DS7_KEY_OPTION pstOption);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeSetDS7Keyoptions(DS7_KEY_OPTION stOption);

        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeSetSymbologyAllEnable();
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeSetSymbologyAllDisable();
        /// <summary>
        /// The ref bool is marshalled as a pointer to a 4-byte BOOL, which the native side sets to
        /// report whether the symbology is enabled.
        /// </summary>
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeGetSymbologyEnable(SYMBOLOGY enSymbology, ref bool bEnable);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeSetSymbologyEnable(SYMBOLOGY enSymbology, bool bEnable);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeGetOSVersion(ref OS_VERSION enOSVersion);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeGetPDAModel(ref PDA_MODEL enPDAModel);
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeGetBarcodeModuleType(ref BARCODE_READER_TYPE enBarcodeReaderType);

        /// <summary>
        /// Extracts the symbology from a message's wParam. The out value is meaningful only when
        /// MBRES_SUCCESS is returned.
        /// </summary>
        [DllImport("DS_BarcodeWrapper.dll")]
        public static extern MB_RESULT DSBarcodeGetSymbologyFromMsgWParam(IntPtr wParam, out SYMBOLOGY enBarcodeType);
        /// <summary>
        /// Copies a null-terminated UTF-16 string from the lParam pointer into a managed string.
        /// The pointed-to memory is not freed here, so this must run while that memory is still
        /// valid, typically while handling the message. A zero lParam yields null.
        /// </summary>
        public static void DSBarcodeGetDataFromMsgLParam(IntPtr lParam, out string barcodeData)
        {
            barcodeData = Marshal.PtrToStringUni(lParam);
        }

        private const int KEY_OPTION_NONE = 0;
        private const int KEY_OPTION_CODEPAGE = 1;
    }
}
