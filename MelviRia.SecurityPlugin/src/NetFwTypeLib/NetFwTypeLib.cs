/*
 * Declares just enough of the Windows Firewall COM interfaces to read or set whether the current
 * profile's firewall is enabled. Callers go from INetFwMgr.LocalPolicy to
 * INetFwPolicy.CurrentProfile to INetFwProfile.FirewallEnabled.
 */
using System;
using System.Runtime.InteropServices;

namespace NetFwTypeLib {
    /// <summary>
    /// The Guid and DispId attributes are what tie these interfaces to the system's COM types.
    /// </summary>
    [ComImport]
    [Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")]
    [TypeIdentifier]
    public interface INetFwMgr {
        INetFwPolicy LocalPolicy {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")]
    [ComImport]
    [TypeIdentifier]
    public interface INetFwPolicy {
        INetFwProfile CurrentProfile {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport]
    [TypeIdentifier]
    [Guid("174A0DDA-E9F9-449D-993B-21AB667CA456")]
    public interface INetFwProfile {
        bool FirewallEnabled {
            [DispId(2)]
            get;
            [DispId(2)]
            [param: In]
            set;
        }
    }
}
