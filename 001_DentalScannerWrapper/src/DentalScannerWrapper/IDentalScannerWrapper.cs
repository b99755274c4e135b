/*
 * Defines the late-bound COM contract through which a host drives the scanner wrapper, plus an
 * enum naming patient data fields. Because the interface is exposed only as IDispatch, callers
 * resolve each member by its fixed DispId rather than by vtable order, so the ids, not the
 * declaration order, are the binding contract.
 */
using System.Runtime.InteropServices;

namespace DentalScannerWrapper
{
    /// <summary>
    /// Values are implicit, FirstName 0 up to Praxis 5, so inserting or reordering members shifts
    /// every later number.
    /// </summary>
    public enum PatientData { FirstName, SecondName, DateOfBirth, ExternalID, Doc, Praxis };

    [ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDentalScannerWrapper
    {
        /// <summary>
        /// DispIds run 1 to 36 without gaps or repeats; changing or reusing one breaks any COM
        /// client that invokes by the old id.
        /// </summary>
        [DispId(1)]
        bool StartScan();
        [DispId(2)]
        string GetImage(int no);
        [DispId(3)]
        void SetDialog(int hParentWnd, int x1, int y1, int width, int height);
        [DispId(4)]
        bool StartService();
        [DispId(5)]
        void SetSidexisPath(string path);
        [DispId(6)]
        string GetIpAddress();
        [DispId(7)]
        string GetName();
        [DispId(8)]
        bool GetDHCP();
        [DispId(9)]
        string State();
        [DispId(10)]
        bool HideScanDlg();
        [DispId(11)]
        bool Ready();
        [DispId(12)]
        void SetCount(int count);
        [DispId(13)]
        void SetPatientData(int position, string data);
        [DispId(14)]
        void SetCentralPluginDirectory(string centralPluginDirectory);
        [DispId(15)]
        void CreateSimulation();
        [DispId(16)]
        bool SetUserName(string name);
        /// <summary>
        /// Over IDispatch the out string travels as a by-reference argument, so the caller must
        /// pass a variable to receive it.
        /// </summary>
        [DispId(17)]
        bool GetUserName(out string name);
        [DispId(18)]
        void SetLanguage(string languageCode);
        [DispId(19)]
        bool Authorize();
        [DispId(20)]
        bool SetAuthorized(bool ok);
        [DispId(21)]
        bool StartConfiguration();
        [DispId(22)]
        bool StartSoftwareUpdate();
        [DispId(23)]
        string GetPort();
        [DispId(24)]
        string GetSubnetMask();
        [DispId(25)]
        string GetFpgaVersion();
        [DispId(26)]
        string GetMainFirmware();
        [DispId(27)]
        string GetHardwareInfo();
        [DispId(28)]
        string GetScanCounter();
        [DispId(29)]
        string GetSerialNumber();
        [DispId(30)]
        bool StartConstCheck();
        [DispId(31)]
        void StartTest(string path);
        [DispId(32)]
        string GetServiceImageTitle(string imageType);
        [DispId(33)]
        void TemplatesNotSupported(string languageCode);
        [DispId(34)]
        string PluginAlreadyRunning(string languageCode);
        [DispId(35)]
        string GetIpGateway();
        [DispId(36)]
        string GetMacAddress();
    }
}
