/*
 * Exercises the Wrapper API against scan.txt, which supplies the scanned input. xUnit builds a
 * fresh instance per test, so the constructor empties the file, opens the scanner and clears both
 * callbacks and the window before each test, and Dispose closes the scanner afterwards. Tests
 * append lines of a number and text with Input; each DSBarcodeScanStart then hands one line to
 * whichever target is set, and every target records into got.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using static TORRADOR.Barcode.Wrapper;

// One class: the stand-in's state is global, so these tests never run in parallel.
public class WrapperTests : IDisposable
{
    /// <summary>
    /// Window-procedure shape whose pointer is passed to DSBarcodeSetWindow; the handler reads the
    /// symbology from wParam and the text from lParam.
    /// </summary>
    delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    const MB_RESULT SUCCESS = MB_RESULT.MBRES_SUCCESS;
    readonly List<string> got = new List<string>();
    readonly pCallBack callback;
    readonly pCallBackWithType callbackWithType;
    /// <summary>
    /// Held in a field because a pointer from Marshal.GetFunctionPointerForDelegate stays valid
    /// only while the delegate is kept alive.
    /// </summary>
    readonly WndProc window;

    public WrapperTests()
    {
        callback = data => got.Add(data.strBarcode);
        callbackWithType = data => got.Add(data.enSymbology + " " + data.strBarcode);
        // Records the wParam decode result, msg in hex, symbology and text, for example
        // MBRES_SUCCESS 400 EAN13 4006381333931 for a line starting with 26.
        window = (hWnd, msg, wParam, lParam) =>
        {
            SYMBOLOGY symbology;
            string text;
            MB_RESULT result = DSBarcodeGetSymbologyFromMsgWParam(wParam, out symbology);
            DSBarcodeGetDataFromMsgLParam(lParam, out text);
            got.Add(result + " " + msg.ToString("X") + " " + symbology + " " + text);
            return IntPtr.Zero;
        };
        // Must exist before opening: without scan.txt DSBarcodeOpen returns MBRES_ERR_OEMOPENFAIL,
        // as OpenAndCloseWithTheirErrors checks.
        File.WriteAllText("scan.txt", "");
        Assert.Equal(SUCCESS, DSBarcodeOpen());
        // Targets are reset because scanner state outlives each test instance.
        DSBarcodeSetCallback(null);
        DSBarcodeSetCallbackWithType(null);
        DSBarcodeSetWindow(IntPtr.Zero);
    }

    public void Dispose()
    {
        DSBarcodeClose();
    }

    /// <summary>
    /// Appends, so lines queue up and successive scans consume them in order.
    /// </summary>
    static void Input(string lines)
    {
        File.AppendAllText("scan.txt", lines);
    }

    [Fact]
    public void OpenAndCloseWithTheirErrors()
    {
        Assert.Equal(MB_RESULT.MBRES_ERR_OPENED, DSBarcodeOpen());
        Assert.Equal(SUCCESS, DSBarcodeClose());
        Assert.Equal(MB_RESULT.MBRES_ERR_NOTOPENED, DSBarcodeClose());
        Assert.Equal(MB_RESULT.MBRES_ERR_NOTOPENED, DSBarcodeScanStart());
        File.Delete("scan.txt");
        // With no scan.txt opening fails; recreating the file lets it succeed again.
        Assert.Equal(MB_RESULT.MBRES_ERR_OEMOPENFAIL, DSBarcodeOpen());
        File.WriteAllText("scan.txt", "");
        Assert.Equal(SUCCESS, DSBarcodeOpen());
    }

    [Fact]
    public void ScanWithCallback()
    {
        DSBarcodeSetCallback(callback);
        Input("26 4006381333931\n57 https://example.org\n");
        // Each start delivers one queued line, so two starts yield both barcodes in file order.
        Assert.Equal(SUCCESS, DSBarcodeScanStart());
        Assert.Equal(SUCCESS, DSBarcodeScanStart());
        Assert.Equal(SUCCESS, DSBarcodeScanStop());
        Assert.Equal(new[] { "4006381333931", "https://example.org" }, got);
    }

    [Fact]
    public void ScanWithCallbackWithType()
    {
        DSBarcodeSetCallbackWithType(callbackWithType);
        // Accented letters, a symbol and a character outside the Basic Multilingual Plane must
        // arrive unchanged, prefixed by QR.
        Input("57 Grüße € 𝄞\n");
        Assert.Equal(SUCCESS, DSBarcodeScanStart());
        Assert.Equal(new[] { "QR Grüße € 𝄞" }, got);
    }

    [Fact]
    public void ScanToWindow()
    {
        DSBarcodeSetWindow(Marshal.GetFunctionPointerForDelegate(window));
        Input("26 4006381333931\n");
        Assert.Equal(SUCCESS, DSBarcodeScanStart());
        Assert.Equal(new[] { "MBRES_SUCCESS 400 EAN13 4006381333931" }, got);
        SYMBOLOGY symbology;
        // The wParam value 83 is rejected with MBRES_ERR_PARAMETER, and the out symbology is still
        // set, to UNKNOWN_TYPE.
        Assert.Equal(MB_RESULT.MBRES_ERR_PARAMETER, DSBarcodeGetSymbologyFromMsgWParam((IntPtr)83, out symbology));
        Assert.Equal(SYMBOLOGY.UNKNOWN_TYPE, symbology);
    }

    [Fact]
    public void TimeoutAndScanAtEndOfInput()
    {
        Int32 timeout = 0;
        Assert.Equal(SUCCESS, DSBarcodeSetTimeOut(100));
        Assert.Equal(SUCCESS, DSBarcodeGetTimeOut(ref timeout));
        Assert.Equal(100, timeout);
        DSBarcodeSetCallback(callback);
        // With no queued input a scan still returns SUCCESS but calls no callback.
        Assert.Equal(SUCCESS, DSBarcodeScanStart());
        Assert.Empty(got);
    }

    [Fact]
    public void SoundTypeAndPathForEachResult()
    {
        foreach (SCAN_RESULT result in Enum.GetValues(typeof(SCAN_RESULT)))
        {
            // Success gets VIB and other results SNDANDVIB; back starts as MUTE so the assertion
            // proves DSBarcodeGetSoundType wrote it.
            SND_TYPE sound = result == SCAN_RESULT.SCAN_SUCCESS ? SND_TYPE.VIB : SND_TYPE.SNDANDVIB, back = SND_TYPE.MUTE;
            StringBuilder path = new StringBuilder(260);
            SCAN_RESULT which = result;
            Assert.Equal(SUCCESS, DSBarcodeSetSoundType(result, sound));
            Assert.Equal(SUCCESS, DSBarcodeSetSoundPath(result, "/sounds/" + result + ".wav"));
            Assert.Equal(SUCCESS, DSBarcodeGetSoundType(ref which, ref back));
            Assert.Equal(SUCCESS, DSBarcodeGetSoundPath(result, path));
            Assert.Equal(sound, back);
            Assert.Equal("/sounds/" + result + ".wav", path.ToString());
        }
        // A SCAN_RESULT cast from 2 is rejected with MBRES_ERR_PARAMETER.
        Assert.Equal(MB_RESULT.MBRES_ERR_PARAMETER, DSBarcodeSetSoundType((SCAN_RESULT)2, SND_TYPE.VIB));
    }

    [Fact]
    public void ScanKeys()
    {
        DS3_DS5_SCANKEY ds3 = new DS3_DS5_SCANKEY { bLeft = true, bTrigger = true }, ds3Back = new DS3_DS5_SCANKEY();
        DS7_SCANKEY ds7 = new DS7_SCANKEY { bRightDown = true, bNaviRight = true }, ds7Back = new DS7_SCANKEY();
        Assert.Equal(SUCCESS, DSBarcodeSetDS3ScanKey(ds3));
        Assert.Equal(SUCCESS, DSBarcodeSetDS7ScanKey(ds7));
        Assert.Equal(SUCCESS, DSBarcodeGetDS3ScanKey(ref ds3Back));
        Assert.Equal(SUCCESS, DSBarcodeGetDS7ScanKey(ref ds7Back));
        // Structs compare field by field, so the flags set above must round-trip.
        Assert.Equal(ds3, ds3Back);
        Assert.Equal(ds7, ds7Back);
    }

    [Fact]
    public void KeyOptions()
    {
        KEY_OPTION option = new KEY_OPTION { nCodePage = 1252, nKeyOption = 1 };
        DS3_DS5_KEY_OPTION ds3 = new DS3_DS5_KEY_OPTION { enTrigger = option }, ds3Back = new DS3_DS5_KEY_OPTION();
        DS7_KEY_OPTION ds7 = new DS7_KEY_OPTION { enNaviRight = option }, ds7Back = new DS7_KEY_OPTION();
        Assert.Equal(SUCCESS, DSBarcodeSetDS3Keyoptions(ds3));
        Assert.Equal(SUCCESS, DSBarcodeSetDS7Keyoptions(ds7));
        Assert.Equal(SUCCESS, DSBarcodeGetDS3Keyoptions(ref ds3Back));
        Assert.Equal(SUCCESS, DSBarcodeGetDS7Keyoptions(ref ds7Back));
        Assert.Equal(ds3, ds3Back);
        Assert.Equal(ds7, ds7Back);
    }

    [Fact]
    public void Enable()
    {
        DSBarcodeSetCallback(callback);
        Input("26 4006381333931\n");
        Assert.Equal(SUCCESS, DSBarcodeSetEnable(false));
        // While disabled, scanning fails with MBRES_ERR and leaves the line queued: after
        // re-enabling, the same barcode is delivered.
        Assert.Equal(MB_RESULT.MBRES_ERR, DSBarcodeScanStart());
        Assert.Empty(got);
        Assert.Equal(SUCCESS, DSBarcodeSetEnable(true));
        Assert.Equal(SUCCESS, DSBarcodeScanStart());
        Assert.Equal(new[] { "4006381333931" }, got);
    }

    [Fact]
    public void Symbologies()
    {
        // Seeded opposite to the expected results so the assertions prove the getters overwrote
        // them.
        bool ean13 = true, qr = false;
        DSBarcodeSetCallback(callback);
        Input("26 4006381333931\n57 https://example.org\n");
        Assert.Equal(SUCCESS, DSBarcodeSetSymbologyAllDisable());
        Assert.Equal(SUCCESS, DSBarcodeSetSymbologyEnable(SYMBOLOGY.QR, true));
        // Only QR is enabled, so across the two scans only the QR line is delivered and the EAN13
        // line produces nothing.
        Assert.Equal(SUCCESS, DSBarcodeScanStart());
        Assert.Equal(SUCCESS, DSBarcodeScanStart());
        Assert.Equal(SUCCESS, DSBarcodeGetSymbologyEnable(SYMBOLOGY.EAN13, ref ean13));
        Assert.Equal(SUCCESS, DSBarcodeGetSymbologyEnable(SYMBOLOGY.QR, ref qr));
        Assert.Equal(SUCCESS, DSBarcodeSetSymbologyAllEnable());
        Assert.Equal(new[] { "https://example.org" }, got);
        Assert.False(ean13);
        Assert.True(qr);
        // One past USPSS4CB is rejected with MBRES_ERR_NOT_SUPPROT_SYMBOLOGY.
        Assert.Equal(MB_RESULT.MBRES_ERR_NOT_SUPPROT_SYMBOLOGY, DSBarcodeSetSymbologyEnable(SYMBOLOGY.USPSS4CB + 1, true));
    }

    [Fact]
    public void DeviceIdentity()
    {
        // Seeded with the UNKNOWN values so the assertions prove each getter wrote DS7, WM_65 and
        // SE4750.
        PDA_MODEL model = PDA_MODEL.UNKNOWN_MODEL;
        OS_VERSION version = OS_VERSION.UNKNOWN_VERSION;
        BARCODE_READER_TYPE reader = BARCODE_READER_TYPE.UNKNOWN_READER_TYPE;
        Assert.Equal(SUCCESS, DSBarcodeGetPDAModel(ref model));
        Assert.Equal(SUCCESS, DSBarcodeGetOSVersion(ref version));
        Assert.Equal(SUCCESS, DSBarcodeGetBarcodeModuleType(ref reader));
        Assert.Equal(PDA_MODEL.DS7, model);
        Assert.Equal(OS_VERSION.WM_65, version);
        Assert.Equal(BARCODE_READER_TYPE.SE4750, reader);
    }
}
