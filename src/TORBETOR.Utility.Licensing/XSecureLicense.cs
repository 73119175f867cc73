/*
 * Reads license data for one application and module number pair from the native XSAdd32.dll and
 * turns it into a Valid flag, start and end dates, the key text and a readable Message. The
 * constructor calls LoadInformation straight away. LoadInformation asks GetLicInfoV for the raw
 * data and, once a license is found and matches this PC when that is required, passes it to
 * ProcessLicense to interpret by key type. Any exception on that path leaves Valid false with the
 * exception text as Message. CheckLicense is a separate check through IsUseKeyOK that sets only
 * Valid.
 */
using System;
using System.Runtime.InteropServices;

namespace TORBETOR.Utility.Licensing
{
    public class XSecureLicense : ILicense
    {
        private const uint XSecureDllVersion = 63;
        private readonly uint _xSecureThisAppNb;
        private readonly uint _xSecureThisModNb;

        /// <summary>
        /// Fills the ref arguments and the key buffer that the caller allocates; its Bool return
        /// tells LoadInformation whether a license was found at all.
        /// </summary>
        [DllImport("XSAdd32.dll", EntryPoint = "GetLicInfoV", SetLastError = true,
                       CharSet = CharSet.Ansi, ExactSpelling = false,
                       CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetLicInfoV(uint appNb, uint modNb, uint dllVersion,
                                               IntPtr pSoftKey, ref bool pIsThePc,
                                               ref ulong pCtStart,
                                               ref ulong pCtExpiration, ref uint pKeyType,
                                               ref uint pIsUseKeyOk);

        [DllImport("XSAdd32.dll", EntryPoint = "IsUseKeyOK", SetLastError = true,
                       CharSet = CharSet.Ansi, ExactSpelling = false,
                       CallingConvention = CallingConvention.Cdecl)]
        private static extern uint IsUseKeyOK(uint appNb, uint modNb, uint dllVersion);

        public bool Valid { get; set; }
        public DateTime? EndDate { get; set; }

        public string Message { get; set; }
        public string LicenseKey { get; set; }
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// checkIsThePc defaults to true; pass false to accept a license even when the library
        /// reports it is not bound to this computer. Valid and Message are already set when the
        /// constructor returns.
        /// </summary>
        public XSecureLicense(uint appNb, uint mdNb, bool checkIsThePc = true)
        {
            _xSecureThisAppNb = appNb;
            _xSecureThisModNb = mdNb;
            LoadInformation(checkIsThePc);
        }

        public void CheckLicense()
        {
            try
            {
                // The returned value carries its own check byte: the top byte must equal a
                // byte-wide hash of the three lower bytes, otherwise Valid is false.
                uint xSecurePubKey = IsUseKeyOK(_xSecureThisAppNb, _xSecureThisModNb, XSecureDllVersion);
                byte[] pubKeyBytes = BitConverter.GetBytes(xSecurePubKey);
                // See the XSecure developper guide "Calling IsUseKeyOK function" paragraph
                const byte i = 181;
                // Each step computes b times nine plus the next byte, truncated to 8 bits,
                // starting from the constant and moving from the low byte upward; pubKeyBytes[3]
                // is the high byte on little-endian machines, since BitConverter follows machine
                // byte order.
                byte b = (byte)((i << 3) + i + (byte)(xSecurePubKey & 0x000000ff));
                b = (byte)((b << 3) + b + (byte)((xSecurePubKey >> 8) & 0x000000ff));
                b = (byte)((b << 3) + b + (byte)((xSecurePubKey >> 16) & 0x000000ff));
                if (b == pubKeyBytes[3])
                {
                    // The position of the result bit starts at 8 and moves up one for each of the
                    // seven marker bits that is set, so it always ends between 8 and 15.
                    int nBitToSkip = 8;
                    if (Convert.ToBoolean(xSecurePubKey & 0x400000)) nBitToSkip++;
                    if (Convert.ToBoolean(xSecurePubKey & 0x10000)) nBitToSkip++;
                    if (Convert.ToBoolean(xSecurePubKey & 0x40)) nBitToSkip++;
                    if (Convert.ToBoolean(xSecurePubKey & 0x8)) nBitToSkip++;
                    if (Convert.ToBoolean(xSecurePubKey & 0x80000)) nBitToSkip++;
                    if (Convert.ToBoolean(xSecurePubKey & 0x2)) nBitToSkip++;
                    if (Convert.ToBoolean(xSecurePubKey & 0x20)) nBitToSkip++;
                    // Valid is true only when the bit at that position is set; for example, with
                    // none of the marker bits set, it tests bit 8 (0x100).
                    Valid = Convert.ToBoolean(xSecurePubKey & (1 << nBitToSkip));
                }
                else
                {
                    Valid = false;
                }
            }
            catch (Exception)
            {
                // A failing native call, such as the library not being loadable, counts as invalid
                // instead of propagating.
                Valid = false;
            }
        }

        public void LoadInformation(bool checkIsThePc)
        {
            uint xSecureAppNb = _xSecureThisAppNb;
            uint xSecureModNb = _xSecureThisModNb;
            IntPtr ptrSoftKey = IntPtr.Zero;

            ulong dtStart = 0;
            ulong dtExpiration = 0;
            bool isThePc = false;
            uint keyType = 0;
            uint isUseKeyOk = 0;
            try
            {
                // This 30-byte unmanaged buffer is where the library writes the key text; the
                // finally block frees it whatever happens.
                ptrSoftKey = Marshal.AllocHGlobal(30);
                if (GetLicInfoV(
                xSecureAppNb, xSecureModNb, XSecureDllVersion
                   , ptrSoftKey, ref isThePc, ref dtStart, ref dtExpiration, ref keyType, ref isUseKeyOk))
                {
                    // When the caller asks for it, a license that the library reports as not for
                    // this PC is rejected before its dates are read.
                    if (checkIsThePc)
                    {
                        if (isThePc)
                        {
                            ProcessLicense(ptrSoftKey, dtStart, dtExpiration, keyType, isUseKeyOk);
                        }
                        else
                        {
                            Valid = false;
                            Message = "XSecure License not for this computer";
                        }
                    }
                    else
                    {
                        ProcessLicense(ptrSoftKey, dtStart, dtExpiration, keyType, isUseKeyOk);
                    }
                }
                else
                {
                    Valid = false;
                    Message = "XSecure License not found";
                }
            }
            catch (Exception ex)
            {
                // This also catches failures from ProcessLicense, such as an expiration too large
                // for AddSeconds, so Message then holds that exception's text.
                Valid = false;
                Message = ex.Message;
            }
            finally
            {
                // The release is guarded so that a failure here does not escape after Valid and
                // Message have been set.
                try
                {
                    if (ptrSoftKey != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptrSoftKey);
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        private void ProcessLicense(IntPtr pSoftKey, ulong ctStart, ulong ctExpiration, uint keyType, uint isUseKeyOk)
        {
            // Reads the buffer as ANSI text up to its first zero byte, whatever the key type.
            LicenseKey = Marshal.PtrToStringAnsi(pSoftKey);
            // A zero isUseKeyOk rejects the license regardless of its dates.
            if (isUseKeyOk > 0)
            {
                // See the XSecure developper guide (annexe : "Comparison of data types") for mapping details
                switch (keyType)
                {
                    case 1:
                        // simple license between 2 dates
                        StartDate = UInt64ToDateTime(ctStart);
                        EndDate = UInt64ToDateTime(ctExpiration);
                        // Both bounds are inclusive, so the license is valid from exactly
                        // StartDate through exactly EndDate, compared against local DateTime.Now.
                        if (DateTime.Now < StartDate || DateTime.Now > EndDate)
                        {
                            Valid = false;
                            Message = "XSecure License no longer valid (start date : " +
                                StartDate?.ToShortDateString() + " end date : " + EndDate.Value.ToShortDateString() + ")";
                        }
                        else
                        {
                            Valid = true;
                            Message = "XSecure License valid from " + StartDate?.ToShortDateString() + " to " + EndDate.Value.ToShortDateString();
                        }
                        break;
                    case 2:
                        // license until a determined date
                        Valid = true;
                        // The start is fixed at the 1970 epoch, so in practice only the expiration
                        // decides the result.
                        StartDate = new DateTime(1970, 1, 1);
                        EndDate = UInt64ToDateTime(ctExpiration);
                        if (DateTime.Now < StartDate || DateTime.Now > EndDate)
                        {
                            Valid = false;
                            Message = "XSecure License no longer valid (end date : " + EndDate.Value.ToShortDateString() + ")";
                        }
                        else
                        {
                            Valid = true;
                            Message = "XSecure License valid until " + EndDate.Value.ToShortDateString();
                        }
                        break;
                    case 3:
                        // license permanent
                        Valid = true;
                        // Both dates are set to null, so callers see no end date for a permanent
                        // key.
                        StartDate = null;
                        EndDate = null;
                        Message = "XSecure License valid (permanent)";
                        break;
                    // Key types 0 and 4 and any unknown value are accepted as unlimited, and
                    // StartDate and EndDate are left unchanged.
                    case 0:
                    case 4:
                    default:
                        Valid = true;
                        Message = "Unlimited XSecure License";
                        break;
                }
            }
            else
            {
                Valid = false;
                Message = "XSecure License not valid";
            }
        }

        private static DateTime UInt64ToDateTime(ulong dt)
        {
            // Treats the value as whole seconds after the 1970 epoch; for example, 86400 gives one
            // day after it. AddSeconds throws when the result falls outside the range of DateTime.
            return new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(dt);
        }

        public static readonly DateTime Epoch = new DateTime(1900, 1, 1);
    }
}
