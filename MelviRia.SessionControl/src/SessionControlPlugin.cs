/*
 * Shows the local server's network sessions and opened files as browsable pages of a client
 * plugin. GetAdditionalComputerDetails offers two entry pages. GetPageDetails decodes each
 * requested page number into a PageID and a four-digit item key, queries the LanmanServer file
 * service through the ADSI COM interfaces declared below, and builds groups of items. Listed
 * sessions and files are stored in per-instance dictionaries under rolling keys, and those keys
 * are embedded in the page numbers of detail links so a later request can find the same object.
 * Page numbers decode correctly only because every PageID has two digits and every item key is
 * padded to four.
 */
using System;
using System.Collections.Generic;
using MM.Monitor.Client;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using MelviRia.SessionControl.Enums;
using MelviRia.SessionControl.Types;

namespace MelviRia.SessionControl
{
    public class SessionControlPlugin : ClientPlugin
    {
        /// <summary>
        /// Last key handed out for SessionCache. It is static, so every plugin instance shares it,
        /// while each instance holds its own dictionary. It runs from 1 to 9999 before wrapping.
        /// </summary>
        private static int SessionKey = 0;
        private static int OpenedFilesKey = 0;
        /// <summary>
        /// Maps the key embedded in a detail page number to the Session shown in an earlier list.
        /// Entries are removed only when the whole cache is cleared on wrap.
        /// </summary>
        private Dictionary<int, Session> SessionCache = new Dictionary<int, Session>( );
        private Dictionary<int, OpenedFile> OpenedFilesCache = new Dictionary<int, OpenedFile>( );

        public override string GetPluginName( )
        {
            return "Session Control";
        }

        public override string GetPluginDescription( )
        {
            return "Plugin used to manage and control network sessions.";
        }

        public override MM.Monitor.Client.Version GetMinimumRequiredAgentVersion( )
        {
            return new MM.Monitor.Client.Version( 2, 9, 3 );
        }

        public override Groups GetAdditionalComputerDetails( )
        {
            Groups ResultGroup = new Groups( );
            Group SessionControlGroup = new Group( "Session Control" );

            // The item part "9999" marks the unfiltered entry page; for LIST_OPENED_FILES it
            // selects every user's files rather than one session's.
            SessionControlGroup.Items.Add( new PageItem( GeneratePageID( PageID.LIST_SESSIONS, "9999" ), "List Sessions" ) );
            SessionControlGroup.Items.Add( new PageItem( GeneratePageID( PageID.LIST_OPENED_FILES, "9999" ), "List Opened Files" ) );

            ResultGroup.Add( SessionControlGroup );
            return ResultGroup;
        }

        public override Groups GetPageDetails( int pageId )
        {
            // Splits the decimal page number: the first two digits are the PageID and the rest is
            // the item key. For example, 110005 gives PageID 11 (LIST_OPENED_FILES) and ID "0005".
            PageID pid = (PageID)int.Parse( pageId.ToString( ).Remove( 2 ) );
            string ID = pageId.ToString( ).Remove( 0, 2 );
            Groups ResultGroups = new Groups( );
            string OSVersion = Environment.OSVersion.Version.ToString( 3 );

            Trace( string.Format( "PageDetails - PID: {0} ID: {1} OSVersion: {2}", (int)pid, ID, OSVersion ) );

            // Environment.OSVersion.Version.ToString(3) yields major.minor.build, and only these
            // three strings are accepted. Any other version gets a single Error group and no
            // file-service query.
            if ( OSVersion != "5.2.3790" && OSVersion != "6.1.7601" && OSVersion != "6.1.7600" )
            {
                Group ErrorGroup = new Group( "Error" );
                ErrorGroup.Items.Add( new SimpleItem( "OS not supported", "Error" ) );
                ResultGroups.Add( ErrorGroup );
                return ResultGroups;
            }

            switch ( pid )
            {
                case PageID.LIST_SESSIONS:
                    Group SessionListGroup = new Group( "Session List" );
                    // Sessions are re-read from the server on every request and each gets a fresh
                    // cache key, so repeated listings keep filling SessionCache until it wraps.
                    List<Session> Sessions = SessionControlPlugin.GetActiveSessions( );

                    foreach ( Session activeSession in Sessions )
                    {
                        // The link carries the cache key padded to four digits; for example, key 7
                        // under SESSION_DETAILS (12) gives page 120007. The item shows the
                        // username and the client computer name.
                        SessionListGroup.Items.Add( new PageItem( GeneratePageID( PageID.SESSION_DETAILS, this.AddToSessionCache( activeSession ).ToString( ) ), activeSession.Username, activeSession.IP ) );
                    }

                    ResultGroups.Add( SessionListGroup );
                    break;

                case PageID.LIST_OPENED_FILES:
                    Group OpenedFilesGroup = new Group( "Opened Files List" );
                    List<OpenedFile> OpenedFiles = null;

                    // ID comes from string.Remove, so it is never null. The "9999" sentinel from
                    // the entry page selects all files, and any other value is treated as a
                    // SessionCache key.
                    if ( ID != null && ID != string.Empty && ID != "9999" )
                    {
                        // A key that is not present, such as one dropped when the cache wrapped,
                        // throws KeyNotFoundException.
                        Session currentSession = SessionCache[int.Parse( ID )];
                        Trace( "PageDetails - Opened Files List got username: " + currentSession.Username );
                        // Filtering is by username, not by session, so files opened by that user
                        // under any session are listed.
                        OpenedFiles = this.GetOpenedFiles( currentSession.Username );
                    }
                    else
                    {
                        OpenedFiles = SessionControlPlugin.GetOpenedFiles( );
                    }

                    foreach ( OpenedFile openedFile in OpenedFiles )
                    {
                        // Each opened file gets its own OpenedFilesCache key, embedded under
                        // OPENED_FILE_DETAILS (13), with the path and lock count as the item text.
                        OpenedFilesGroup.Items.Add( new PageItem( GeneratePageID( PageID.OPENED_FILE_DETAILS, this.AddToOpenedFilesCache( openedFile ).ToString( ) ), openedFile.Path, openedFile.LockCount.ToString( ) ) );
                    }

                    ResultGroups.Add( OpenedFilesGroup );
                    break;

                case PageID.SESSION_DETAILS:
                    Group SessionDetailsGroup = new Group( "Session Details" );
                    // Reads the Session captured when the list was built, so the page shows
                    // list-time values without querying the server again.
                    Session viewSession = SessionCache[int.Parse( ID )];

                    SessionDetailsGroup.Items.Add( new SimpleItem( "Username", viewSession.Username ) );
                    SessionDetailsGroup.Items.Add( new SimpleItem( "IP", viewSession.IP ) );

                    Group SessionActionsGroup = new Group( "Actions" );
                    SessionActionsGroup.Items.Add( new PageItem( GeneratePageID( PageID.LIST_OPENED_FILES, viewSession.ID.ToString( ) ), "Opened Files" ) );

                    ResultGroups.Add( SessionDetailsGroup );
                    ResultGroups.Add( SessionActionsGroup );
                    break;

                case PageID.OPENED_FILE_DETAILS:
                    Group OpenedFileDetailsGroup = new Group( "Opened File Details" );
                    // Reads the OpenedFile stored when the list page was built; an unknown key
                    // throws KeyNotFoundException.
                    OpenedFile viewFile = OpenedFilesCache[int.Parse( ID )];

                    OpenedFileDetailsGroup.Items.Add( new SimpleItem( "Username", viewFile.Username ) );
                    OpenedFileDetailsGroup.Items.Add( new SimpleItem( "Path", viewFile.Path ) );
                    OpenedFileDetailsGroup.Items.Add( new SimpleItem( "Lock Count", viewFile.LockCount.ToString( ) ) );

                    ResultGroups.Add( OpenedFileDetailsGroup );
                    break;
            }

            // A PageID outside the four cases falls through the switch and returns an empty
            // Groups.
            return ResultGroups;
        }

        /// <summary>
        /// Hands out keys 1 through 9999. When the cache already holds 9999 entries, it is cleared,
        /// the key restarts and Session's ID counter is reset, so the next key returned is 1. Keys
        /// must stay within four digits to fit the page-number format.
        /// </summary>
        private int AddToSessionCache( Session value )
        {
            if ( this.SessionCache.Count == 9999 )
            {
                SessionControlPlugin.SessionKey = 0;
                this.SessionCache.Clear( );
                Session.ResetID( );
            }

            SessionControlPlugin.SessionKey++;
            this.SessionCache.Add( SessionControlPlugin.SessionKey, value );
            return SessionControlPlugin.SessionKey;
        }

        /// <summary>
        /// Same wrapping scheme as AddToSessionCache, but triggered by the key reaching 9999 rather
        /// than by the entry count. The two behave alike while key and entry count move together.
        /// </summary>
        private int AddToOpenedFilesCache( OpenedFile value )
        {
            if ( SessionControlPlugin.OpenedFilesKey == 9999 )
            {
                SessionControlPlugin.OpenedFilesKey = 0;
                this.OpenedFilesCache.Clear( );
                OpenedFile.ResetID( );
            }

            SessionControlPlugin.OpenedFilesKey++;
            this.OpenedFilesCache.Add( SessionControlPlugin.OpenedFilesKey, value );
            return SessionControlPlugin.OpenedFilesKey;
        }

        /// <summary>
        /// Binds to the local LanmanServer service through the WinNT ADSI provider and copies each
        /// current session into a Session, title-casing the user name ("jsmith" becomes "Jsmith";
        /// an all-caps "ADMIN" stays as is). If the native object does not expose
        /// IADsFileServiceOperations, the list comes back empty.
        /// </summary>
        private static List<Session> GetActiveSessions( )
        {
            DirectoryEntry LocalMachine = new DirectoryEntry( string.Format( "WinNT://{0}/LanmanServer", Environment.MachineName ) );
            ActiveDs.IADsFileServiceOperations FileService = LocalMachine.NativeObject as ActiveDs.IADsFileServiceOperations;
            List<Session> Sessions = new List<Session>( );
            // Passing false for useUserOverride keeps the casing rules independent of the
            // machine's regional settings.
            System.Globalization.TextInfo textInfo = new System.Globalization.CultureInfo( "en-US", false ).TextInfo;

            if ( FileService != null )
            {
                foreach ( ActiveDs.IADsSession session in FileService.Sessions( ) )
                {
                    Session newSession = new Session( textInfo.ToTitleCase( session.User ), session.Computer );
                    Sessions.Add( newSession );
                }
            }

            // The directory binding is released before returning; the returned Session objects
            // hold plain strings, not COM objects.
            LocalMachine.Close( );
            LocalMachine.Dispose( );

            return Sessions;
        }

        /// <summary>
        /// Lists every open resource on the server across all users, copying user, path and lock
        /// count into OpenedFile objects.
        /// </summary>
        private static List<OpenedFile> GetOpenedFiles( )
        {
            DirectoryEntry LocalMachine = new DirectoryEntry( string.Format( "WinNT://{0}/LanmanServer", Environment.MachineName ) );
            ActiveDs.IADsFileServiceOperations FileService = LocalMachine.NativeObject as ActiveDs.IADsFileServiceOperations;
            ActiveDs.IADsCollection ResourceCollection = FileService.Resources( );
            List<OpenedFile> OpenedFiles = new List<OpenedFile>( );
            System.Globalization.TextInfo textInfo = new System.Globalization.CultureInfo( "en-US", false ).TextInfo;

            if ( FileService != null )
            {
                foreach ( ActiveDs.IADsResource resource in ResourceCollection )
                {
                    OpenedFile newOpenedFile = new OpenedFile( textInfo.ToTitleCase( resource.User ), resource.Path, resource.LockCount );
                    OpenedFiles.Add( newOpenedFile );
                }
            }

            LocalMachine.Close( );
            LocalMachine.Dispose( );

            return OpenedFiles;
        }

        /// <summary>
        /// Runs the same query as the parameterless overload but keeps only resources whose user
        /// matches Username after ToLower on both sides, so the title-cased name from a Session
        /// still matches the server's name. Non-matching entries are only traced.
        /// </summary>
        private List<OpenedFile> GetOpenedFiles( string Username )
        {
            DirectoryEntry LocalMachine = new DirectoryEntry( string.Format( "WinNT://{0}/LanmanServer", Environment.MachineName ) );
            ActiveDs.IADsFileServiceOperations FileService = LocalMachine.NativeObject as ActiveDs.IADsFileServiceOperations;
            ActiveDs.IADsCollection ResourceCollection = FileService.Resources( );
            List<OpenedFile> OpenedFiles = new List<OpenedFile>( );
            System.Globalization.TextInfo textInfo = new System.Globalization.CultureInfo( "en-US", false ).TextInfo;

            if ( FileService != null )
            {
                foreach ( ActiveDs.IADsResource resource in ResourceCollection )
                {
                    if ( resource.User.ToLower( ) == Username.ToLower( ) )
                    {
                        OpenedFile newOpenedFile = new OpenedFile( textInfo.ToTitleCase( resource.User ), resource.Path, resource.LockCount );
                        OpenedFiles.Add( newOpenedFile );
                    }
                    else
                    {
                        Trace( string.Format( "GetOpenedFiles not matching: {0} with: {1}", resource.User, Username.ToUpper( ) ) );
                    }
                }
            }

            LocalMachine.Close( );
            LocalMachine.Dispose( );

            return OpenedFiles;
        }

        /// <summary>
        /// Left-pads itemID with zeros to four characters and appends it to the two-digit PageID;
        /// for example, (SESSION_DETAILS, "42") gives "120042", parsed as 120042. An itemID of five
        /// or more characters is used as is.
        /// </summary>
        private static int GeneratePageID( PageID pid, string itemID )
        {
            while ( itemID.Length < 4 )
            {
                itemID = itemID.Insert( 0, "0" );
            }

            return int.Parse( string.Format( "{0}{1}", (int)pid, itemID ) );
        }
    }
}

namespace ActiveDs
{
    /// <summary>
    /// COM declarations of the ADSI interfaces the plugin casts to; the GUIDs identify the native
    /// interfaces, and the base interfaces declare no members.
    /// </summary>
    [Guid( "FD8256D0-FD15-11CE-ABC4-02608C9E7553" )]
    [ComImport]
    public interface IADs
    {
    }

    [Guid( "5D7B33F0-31CA-11CF-A98A-00AA006BC149" )]
    [ComImport]
    public interface IADsServiceOperations : IADs
    {
    }

    [Guid( "A02DED10-31CA-11CF-A98A-00AA006BC149" )]
    [ComImport]
    public interface IADsFileServiceOperations : IADsServiceOperations, IADs
    {
        /// <summary>
        /// Both methods return collections that the plugin walks with foreach.
        /// </summary>
        [DispId( 35 )]
        IADsCollection Sessions( );

        [DispId( 36 )]
        IADsCollection Resources( );
    }

    [Guid( "72B945E0-253B-11CF-A988-00AA006BC149" )]
    [ComImport]
    public interface IADsCollection : System.Collections.IEnumerable
    {
        #region IEnumerable Members

        /// <summary>
        /// DispId -4 is the standard new-enum dispatch ID; the custom marshaler wraps the returned
        /// IEnumVARIANT as an IEnumerator so foreach works over the collection.
        /// </summary>
        [DispId( -4 )]
        [return: MarshalAs( UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" )]
        System.Collections.IEnumerator GetEnumerator( );

        #endregion
    }

    /// <summary>
    /// User, Path and LockCount are read from each resource to build an OpenedFile.
    /// </summary>
    [Guid( "34A05B20-4AAB-11CF-AE2C-00AA006EBFB9" )]
    [ComImport]
    public interface IADsResource : IADs
    {
        [DispId( 15 )]
        string User
        {
            [return: MarshalAs( UnmanagedType.BStr )]
            get;
        }

        [DispId( 17 )]
        string Path
        {
            [return: MarshalAs( UnmanagedType.BStr )]
            get;
        }

        [DispId( 18 )]
        int LockCount
        {
            get;
        }
    }

    /// <summary>
    /// User and Computer become a Session's Username and IP fields.
    /// </summary>
    [Guid( "398B7DA0-4AAB-11CF-AE2C-00AA006EBFB9" )]
    [ComImport]
    public interface IADsSession : IADs
    {
        [DispId( 15 )]
        string User
        {
            [return: MarshalAs( UnmanagedType.BStr )]
            get;
        }

        [DispId( 17 )]
        string Computer
        {
            [return: MarshalAs( UnmanagedType.BStr )]
            get;
        }
    }
}

namespace MelviRia.SessionControl.Enums
{
    /// <summary>
    /// Values run 10 to 13 and must stay two digits, since GetPageDetails takes exactly the first
    /// two digits of a page number as the PageID.
    /// </summary>
    public enum PageID
    {
        LIST_SESSIONS = 10,
        LIST_OPENED_FILES,
        SESSION_DETAILS,
        OPENED_FILE_DETAILS
    }
}
