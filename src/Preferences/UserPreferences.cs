using System;
using System.IO;
using System.Timers;
using System.Windows.Forms;
using System.Collections;
using Welveno.Logging;
using Encryption;

namespace Welveno.Preferences
{
	/// <summary>
	/// Handles the user's preferences, which can be saved to and loaded from disk.
	/// </summary>
	public class UserPreferences
	{
		/// <summary>
		/// Both encrypt and decrypt use this key, so changing it makes the username, password and
		/// client fields already on disk unreadable.
		/// </summary>
		private const string KEY = "CHANGEME";
		private const string SETTINGS_FILE = "welveno.ini";
		private const string ACCOUNT_SETTINGS_SECTION_TITLE = "Account Settings";
		private const string XMLRPC_SETTINGS_SECTION_TITLE = "XML-RPC Settings";
		private const string APP_SETTINGS_SECTION_TITLE = "Application Settings";

        // XML-RPC Settings
        private const string HOST_NAME_KEY = "Host Name";
        private const string CLIENT_NAME_KEY = "Client Name";
        private const string CLIENT_PASSWORD_KEY = "Client Password";
        private const string REFERRAL_MEDIUM_KEY = "Referral Medium";

        // Account Settings
		private const string NAME_KEY = "Name";
		private const string BUSINESS_NAME_KEY = "Business Name";
		private const string EMAIL_ADDRESS_KEY = "Email Address";
		private const string USERNAME_KEY = "Username";
        private const string PASSWORD_KEY = "Password";
        private const string PRIMARY_PHONE_KEY = "Primary Phone";
        private const string PRIMARY_FAX_KEY = "Primary Fax";

        // Application Settings
        private const string USE_DEFAULT_COUNTRY_KEY = "Use Default Country";
        private const string DEFAULT_COUNTRY_INDEX_KEY = "Default Country Index";
        private const string DISABLE_AUTO_COVER_PAGE_KEY = "Disable Auto Cover Page";
        private const string USE_ALTERNATE_EMAIL_KEY = "Use Alternate Email Address";
        private const string ALTERNATE_EMAIL_KEY = "Alternate Email Address";
        private const string TOP_UP_AMOUNT_INDEX_KEY = "Top Up Amount Index";
        private const string BILLING_NAME_KEY = "Billing Name";
        private const string BILLING_ADDRESS_KEY = "Billing Address";
        private const string BILLING_CITY_KEY = "Billing City";
        private const string BILLING_STATE_KEY = "Billing State";
        private const string BILLING_ZIP_CODE_KEY = "Billing Zip Code";
        private const string UPDATE_CHECK_INTERVAL_KEY = "Update Check Interval";
		private const string LAST_UPDATE_CHECK_KEY = "Last Update Check";
		
		/// <summary>
		/// Account Settings
		/// </summary>
		private Hashtable accountSettingsTable;

        /// <summary>
        /// XML-RPC Settings
        /// </summary>
        private Hashtable xmlrpcSettingsTable;

		/// <summary>
		/// Application Settings
		/// </summary>
		private Hashtable applicationSettingsTable;

		/// <summary>
		/// The settings file.
		/// </summary>
		private IniFile settingsFile;

		/// <summary>
		/// The one and only instance.
		/// </summary>
		private static UserPreferences theInstance;

		/// <summary>
		/// Retrieves the one and only instance of this class.
		/// </summary>
		/// <returns>The only instance of UserPreferences</returns>
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
		public static UserPreferences instance()
		{
			// Synchronized on a static method locks on the type, so concurrent first calls still
			// create only one instance. The constructor, and any MessageBox it shows, runs while
			// that lock is held.
			if( theInstance == null )
			{
				theInstance = new UserPreferences();
			}
			return theInstance;
		}

		/// <summary>
		/// Encrypt some data using our key, init vector, and factory.
		/// </summary>
		/// <param name="data">The data to encrypt.</param>
		/// <returns>The encrypted data.</returns>
		private byte[] encrypt( byte[] data )
		{
			// The algorithm, IV and key here must stay identical to those in decrypt. If any of
			// them changes, values already saved in the file no longer decrypt. loadPreferences
			// then falls back to defaults for every setting.
			Encryption.Encryptor encryptor = new Encryptor(EncryptionAlgorithm.Rijndael);
			encryptor.IV = System.Text.Encoding.ASCII.GetBytes( "init vec" );
			return encryptor.Encrypt(data, System.Text.Encoding.ASCII.GetBytes( KEY ));
		}

		/// <summary>
		/// Decrypt some data using our key, init vector, and factory.
		/// </summary>
		/// <param name="data">The data to decrypt.</param>
		/// <returns>The decrypted data.</returns>
		private byte[] decrypt( byte[] data )
		{
			Encryption.Decryptor decryptor = new Decryptor(EncryptionAlgorithm.Rijndael);
			decryptor.IV = System.Text.Encoding.ASCII.GetBytes( "init vec" );
			return decryptor.Decrypt(data, System.Text.Encoding.ASCII.GetBytes( KEY ));
		}

		/// <summary>
		/// Convert an array of bytes to an array of chars.
		/// </summary>
		/// <param name="bytes">The array of bytes to convert.</param>
		/// <returns>The array of chars containing the same data as the passed in bytes.</returns>
		private char[] convertBytesToChars( byte[] bytes )
		{
			char[] chars = new char[bytes.Length];
			for( int i = 0; i < bytes.Length; i++ )
			{
				// Each byte becomes the char with the same code, 0 to 255. This reverses
				// convertCharsToBytes exactly, so the decrypted text matches what was saved.
				chars[i] = Convert.ToChar( bytes[i] );
			}
			return chars;
		}

		/// <summary>
		/// Convert an array of chars to an array of bytes.
		/// </summary>
		/// <param name="chars">The array of chars to convert.</param>
		/// <returns>The array of bytes containing the same data as the passed in chars.</returns>
		private byte[] convertCharsToBytes( char[] chars )
		{
			byte[] bytes = new byte[chars.Length];
			for( int i = 0; i < chars.Length; i++ )
			{
				// Convert.ToByte throws OverflowException for any char above 255, so a username or
				// password with such a character can't be saved. saveSettings catches the
				// exception and shows its error box.
				bytes[i] = Convert.ToByte( chars[i] );
			}
			return bytes;
		}

		/// <summary>
		/// Private constructor, sets up defaults, then loads preferences from disk.
		/// </summary>
        private UserPreferences() // singleton
		{
			// Loading happens in the constructor, so instance() always returns populated tables.
			// If the file can't be read, those tables hold the defaults.
			loadPreferences();
		}

        /// <summary>
        /// Reloads our settings from our source.
        /// </summary>
        public void reloadSettings()
        {
            loadPreferences();
        }

		/// <summary>
		/// Initializes the table of settings to their default values.
		/// </summary>
		private void initializeDefaultSettings()
		{
			// New tables are built rather than the old ones cleared. Add throws on a duplicate
			// key, and a fresh table rules that out on every reload.
			accountSettingsTable = new System.Collections.Hashtable();
			accountSettingsTable.Add( NAME_KEY, "" );
			accountSettingsTable.Add( BUSINESS_NAME_KEY, "" );
			accountSettingsTable.Add( EMAIL_ADDRESS_KEY, "" );
			accountSettingsTable.Add( USERNAME_KEY, "" );
			accountSettingsTable.Add( PASSWORD_KEY, "" );
			accountSettingsTable.Add( PRIMARY_PHONE_KEY, "" );
            accountSettingsTable.Add( PRIMARY_FAX_KEY, "" );

            xmlrpcSettingsTable = new System.Collections.Hashtable();
            xmlrpcSettingsTable.Add( HOST_NAME_KEY, "https://xmlrpc.faxgateway.example" );
            xmlrpcSettingsTable.Add( CLIENT_NAME_KEY, "YOUR_CLIENT_NAME" );
            xmlrpcSettingsTable.Add( CLIENT_PASSWORD_KEY, "YOUR_CLIENT_PASSWORD" );
            xmlrpcSettingsTable.Add( REFERRAL_MEDIUM_KEY, "www.welveno.example" );

			applicationSettingsTable = new System.Collections.Hashtable();
			applicationSettingsTable.Add( USE_DEFAULT_COUNTRY_KEY, false );
			applicationSettingsTable.Add( DEFAULT_COUNTRY_INDEX_KEY, 0 );
			applicationSettingsTable.Add( DISABLE_AUTO_COVER_PAGE_KEY, false );
			applicationSettingsTable.Add( USE_ALTERNATE_EMAIL_KEY, false );
			applicationSettingsTable.Add( ALTERNATE_EMAIL_KEY, "" );
			applicationSettingsTable.Add( TOP_UP_AMOUNT_INDEX_KEY, 1 );
			applicationSettingsTable.Add( BILLING_NAME_KEY, "" );
			applicationSettingsTable.Add( BILLING_ADDRESS_KEY, "" );
			applicationSettingsTable.Add( BILLING_ZIP_CODE_KEY, "" );
			applicationSettingsTable.Add( BILLING_CITY_KEY, "" );
			applicationSettingsTable.Add( BILLING_STATE_KEY, "" );
			// The default is the current time as Int64 ticks. With no file, the first check
			// interval is counted from startup.
			applicationSettingsTable.Add( LAST_UPDATE_CHECK_KEY, System.DateTime.Now.Ticks );
			applicationSettingsTable.Add( UPDATE_CHECK_INTERVAL_KEY, 3 );
		}

		/// <summary>
		/// Loads the preferences from user preferences file.
		/// </summary>
		private void loadPreferences()
		{
            try
            {
                // Defaults are rebuilt first, so every key exists even when the file is absent. It
                // also means reloadSettings discards any property changes that weren't saved.
                initializeDefaultSettings();
                // The file sits in the executable's folder, and both load and save build the same
                // path. A missing file is not an error: the defaults simply stay.
                if (File.Exists(Application.StartupPath + Path.DirectorySeparatorChar + SETTINGS_FILE))
                    loadSettingsFromFile();
            }
            catch (Exception e)
            {
                Logger.log(LogType.ERROR, e.ToString());
                // The error goes both to the log and to the console before the user is told.
                Console.Out.Write(e);
                // Nothing read before the failure is kept: the defaults the message names are used.
                initializeDefaultSettings();
                String message = "Welveno was unable to load your settings. Please make sure\r\n" +
                    "that you have sufficient privileges to create files. Default settings\r\n" +
                    "will be used.";
                MessageBox.Show(message, "Unable to Load Settings", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

		/// <summary>
		/// Loads the preferences from the preferences file on disk.
		/// </summary>
		private void loadSettingsFromFile()
		{
            // The IniFile is created once and reused by later reloads and saves.
            if (settingsFile == null)
                settingsFile = new IniFile(Application.StartupPath + Path.DirectorySeparatorChar + SETTINGS_FILE);

			accountSettingsTable[NAME_KEY] = settingsFile.readValue( ACCOUNT_SETTINGS_SECTION_TITLE, NAME_KEY );
			accountSettingsTable[BUSINESS_NAME_KEY] = settingsFile.readValue( ACCOUNT_SETTINGS_SECTION_TITLE, BUSINESS_NAME_KEY );
			accountSettingsTable[EMAIL_ADDRESS_KEY] = settingsFile.readValue( ACCOUNT_SETTINGS_SECTION_TITLE, EMAIL_ADDRESS_KEY );
            // The username and password are trimmed before the empty check. Whitespace alone
            // therefore counts as "no value" instead of reaching the byte parser.
            string usernameValue = settingsFile.readValue(ACCOUNT_SETTINGS_SECTION_TITLE, USERNAME_KEY).Trim();
            string passwordValue = settingsFile.readValue(ACCOUNT_SETTINGS_SECTION_TITLE, PASSWORD_KEY).Trim();
            byte[] encryptedUsername = usernameValue == "" ? new byte[0] : delimitedStringToByteArray(usernameValue);
            byte[] encryptedPassword = passwordValue == "" ? new byte[0] : delimitedStringToByteArray(passwordValue);
            // A zero-length byte array means nothing was stored. The decrypt call is skipped, so
            // an empty field never goes through the cipher.
            string username = encryptedUsername.Length == 0 ? "" : new String(convertBytesToChars(decrypt(encryptedUsername)));
            string password = encryptedPassword.Length == 0 ? "" : new String(convertBytesToChars(decrypt(encryptedPassword)));
			accountSettingsTable[USERNAME_KEY] = username;
			accountSettingsTable[PASSWORD_KEY] = password;
			accountSettingsTable[PRIMARY_PHONE_KEY] = settingsFile.readValue( ACCOUNT_SETTINGS_SECTION_TITLE, PRIMARY_PHONE_KEY );
            accountSettingsTable[PRIMARY_FAX_KEY] = settingsFile.readValue(ACCOUNT_SETTINGS_SECTION_TITLE, PRIMARY_FAX_KEY);

            // The client fields are not trimmed, so whitespace alone here goes to the byte parser
            // and throws.
            string encryptedClientName = settingsFile.readValue( XMLRPC_SETTINGS_SECTION_TITLE, CLIENT_NAME_KEY );
            byte[] encryptedClientNameBytes = encryptedClientName == "" ? new byte[0] : delimitedStringToByteArray(encryptedClientName);
            string clientName = encryptedClientNameBytes.Length == 0 ? "" : new string(convertBytesToChars(decrypt(encryptedClientNameBytes)));
            string encryptedClientPassword = settingsFile.readValue(XMLRPC_SETTINGS_SECTION_TITLE, CLIENT_PASSWORD_KEY);
            byte[] encryptedClientPasswordBytes = encryptedClientPassword == "" ? new byte[0] : delimitedStringToByteArray(encryptedClientPassword);
            string clientPassword = encryptedClientPasswordBytes.Length == 0 ? "" : new string(convertBytesToChars(decrypt(encryptedClientPasswordBytes)));
            xmlrpcSettingsTable[HOST_NAME_KEY] = settingsFile.readValue( XMLRPC_SETTINGS_SECTION_TITLE, HOST_NAME_KEY );
            xmlrpcSettingsTable[CLIENT_NAME_KEY] = clientName;
            xmlrpcSettingsTable[CLIENT_PASSWORD_KEY] = clientPassword;
            xmlrpcSettingsTable[REFERRAL_MEDIUM_KEY] = settingsFile.readValue( XMLRPC_SETTINGS_SECTION_TITLE, REFERRAL_MEDIUM_KEY );

            // If any value here fails to parse, the exception reaches loadPreferences. That method
            // resets all three tables to defaults, so one bad entry also throws away the values
            // read correctly before it.
            applicationSettingsTable[TOP_UP_AMOUNT_INDEX_KEY] = Convert.ToInt32( settingsFile.readValue( APP_SETTINGS_SECTION_TITLE, TOP_UP_AMOUNT_INDEX_KEY ) );
			applicationSettingsTable[BILLING_NAME_KEY] = settingsFile.readValue( APP_SETTINGS_SECTION_TITLE, BILLING_NAME_KEY );
			applicationSettingsTable[BILLING_ADDRESS_KEY] = settingsFile.readValue( APP_SETTINGS_SECTION_TITLE, BILLING_ADDRESS_KEY );
			applicationSettingsTable[BILLING_CITY_KEY] = settingsFile.readValue( APP_SETTINGS_SECTION_TITLE, BILLING_CITY_KEY );
			applicationSettingsTable[BILLING_STATE_KEY] = settingsFile.readValue( APP_SETTINGS_SECTION_TITLE, BILLING_STATE_KEY );
			applicationSettingsTable[BILLING_ZIP_CODE_KEY] = settingsFile.readValue( APP_SETTINGS_SECTION_TITLE, BILLING_ZIP_CODE_KEY );
			// This stores a UInt32, while the default is an Int32. A boxed value's type depends on
			// where it came from, so readers go through Convert rather than a direct cast.
			applicationSettingsTable[UPDATE_CHECK_INTERVAL_KEY] = Convert.ToUInt32( settingsFile.readValue( APP_SETTINGS_SECTION_TITLE, UPDATE_CHECK_INTERVAL_KEY ) );
			// This stores a UInt64, while the default and setLastUpdateCheck store Int64 ticks.
			// getLastUpdateCheck and saveSettings convert, so they accept either type.
			applicationSettingsTable[LAST_UPDATE_CHECK_KEY] = Convert.ToUInt64( settingsFile.readValue( APP_SETTINGS_SECTION_TITLE, LAST_UPDATE_CHECK_KEY ) );
			applicationSettingsTable[USE_DEFAULT_COUNTRY_KEY] = Convert.ToBoolean( settingsFile.readValue( APP_SETTINGS_SECTION_TITLE, USE_DEFAULT_COUNTRY_KEY ) );
			applicationSettingsTable[DEFAULT_COUNTRY_INDEX_KEY] = Convert.ToInt32( settingsFile.readValue( APP_SETTINGS_SECTION_TITLE, DEFAULT_COUNTRY_INDEX_KEY ) );
			applicationSettingsTable[DISABLE_AUTO_COVER_PAGE_KEY] = Convert.ToBoolean( settingsFile.readValue( APP_SETTINGS_SECTION_TITLE, DISABLE_AUTO_COVER_PAGE_KEY ) );
			applicationSettingsTable[USE_ALTERNATE_EMAIL_KEY] = Convert.ToBoolean( settingsFile.readValue( APP_SETTINGS_SECTION_TITLE, USE_ALTERNATE_EMAIL_KEY ) );
			applicationSettingsTable[ALTERNATE_EMAIL_KEY] = settingsFile.readValue( APP_SETTINGS_SECTION_TITLE, ALTERNATE_EMAIL_KEY );
		}

		/// <summary>
		/// Saves the preferences to disk.
		/// </summary>
        public void saveSettings()
		{
            try
            {
                // Saving can come before any load found a file. In that case the IniFile is
                // created here, and writing creates the file.
                if (settingsFile == null)
                    settingsFile = new IniFile(Application.StartupPath + Path.DirectorySeparatorChar + SETTINGS_FILE);

                string username = (string)accountSettingsTable[USERNAME_KEY];
                string password = (string)accountSettingsTable[PASSWORD_KEY];
                // An empty value is written as "" instead of being encrypted. On load, "" is
                // mapped straight back to an empty string, so this pairs with the length checks in
                // loadSettingsFromFile.
                byte[] encryptedUsername = username == "" ? new byte[0] : encrypt(convertCharsToBytes(username.ToCharArray()));
                byte[] encryptedPassword = password == "" ? new byte[0] : encrypt(convertCharsToBytes(password.ToCharArray()));
                settingsFile.writeValue(ACCOUNT_SETTINGS_SECTION_TITLE, NAME_KEY, (string)accountSettingsTable[NAME_KEY]);
                settingsFile.writeValue(ACCOUNT_SETTINGS_SECTION_TITLE, BUSINESS_NAME_KEY, (string)accountSettingsTable[BUSINESS_NAME_KEY]);
                settingsFile.writeValue(ACCOUNT_SETTINGS_SECTION_TITLE, EMAIL_ADDRESS_KEY, (string)accountSettingsTable[EMAIL_ADDRESS_KEY]);
                settingsFile.writeValue(ACCOUNT_SETTINGS_SECTION_TITLE, USERNAME_KEY, encryptedUsername.Length == 0 ? "" : byteArrayToDelimitedString(encryptedUsername));
                settingsFile.writeValue(ACCOUNT_SETTINGS_SECTION_TITLE, PASSWORD_KEY, encryptedPassword.Length == 0 ? "" : byteArrayToDelimitedString(encryptedPassword));
                settingsFile.writeValue(ACCOUNT_SETTINGS_SECTION_TITLE, PRIMARY_PHONE_KEY, (string)accountSettingsTable[PRIMARY_PHONE_KEY]);
                settingsFile.writeValue(ACCOUNT_SETTINGS_SECTION_TITLE, PRIMARY_FAX_KEY, (string)accountSettingsTable[PRIMARY_FAX_KEY]);

                byte[] encryptedClientName = encrypt(convertCharsToBytes("YOUR_CLIENT_NAME".ToCharArray()));
                byte[] encryptedClientPassword = encrypt(convertCharsToBytes("YOUR_CLIENT_PASSWORD".ToCharArray()));
                settingsFile.writeValue(XMLRPC_SETTINGS_SECTION_TITLE, HOST_NAME_KEY, (string)xmlrpcSettingsTable[HOST_NAME_KEY]);
                settingsFile.writeValue(XMLRPC_SETTINGS_SECTION_TITLE, CLIENT_NAME_KEY, byteArrayToDelimitedString(encryptedClientName));
                settingsFile.writeValue(XMLRPC_SETTINGS_SECTION_TITLE, CLIENT_PASSWORD_KEY, byteArrayToDelimitedString(encryptedClientPassword));
                settingsFile.writeValue(XMLRPC_SETTINGS_SECTION_TITLE, REFERRAL_MEDIUM_KEY, (string)xmlrpcSettingsTable[REFERRAL_MEDIUM_KEY]);

                settingsFile.writeValue(APP_SETTINGS_SECTION_TITLE, TOP_UP_AMOUNT_INDEX_KEY, Convert.ToString(applicationSettingsTable[TOP_UP_AMOUNT_INDEX_KEY]));
                settingsFile.writeValue(APP_SETTINGS_SECTION_TITLE, BILLING_NAME_KEY, (string)applicationSettingsTable[BILLING_NAME_KEY]);
                settingsFile.writeValue(APP_SETTINGS_SECTION_TITLE, BILLING_ADDRESS_KEY, (string)applicationSettingsTable[BILLING_ADDRESS_KEY]);
                settingsFile.writeValue(APP_SETTINGS_SECTION_TITLE, BILLING_CITY_KEY, (string)applicationSettingsTable[BILLING_CITY_KEY]);
                settingsFile.writeValue(APP_SETTINGS_SECTION_TITLE, BILLING_STATE_KEY, (string)applicationSettingsTable[BILLING_STATE_KEY]);
                settingsFile.writeValue(APP_SETTINGS_SECTION_TITLE, BILLING_ZIP_CODE_KEY, (string)applicationSettingsTable[BILLING_ZIP_CODE_KEY]);
                settingsFile.writeValue(APP_SETTINGS_SECTION_TITLE, UPDATE_CHECK_INTERVAL_KEY, Convert.ToString(applicationSettingsTable[UPDATE_CHECK_INTERVAL_KEY]));
                // The conversion to UInt64 accepts both boxed types. DateTime ticks are never
                // negative, so it doesn't overflow for values that came from a DateTime.
                settingsFile.writeValue(APP_SETTINGS_SECTION_TITLE, LAST_UPDATE_CHECK_KEY, Convert.ToString(Convert.ToUInt64(applicationSettingsTable[LAST_UPDATE_CHECK_KEY])));
                settingsFile.writeValue(APP_SETTINGS_SECTION_TITLE, USE_DEFAULT_COUNTRY_KEY, Convert.ToString(applicationSettingsTable[USE_DEFAULT_COUNTRY_KEY]));
                settingsFile.writeValue(APP_SETTINGS_SECTION_TITLE, DEFAULT_COUNTRY_INDEX_KEY, Convert.ToString(applicationSettingsTable[DEFAULT_COUNTRY_INDEX_KEY]));
                settingsFile.writeValue(APP_SETTINGS_SECTION_TITLE, DISABLE_AUTO_COVER_PAGE_KEY, Convert.ToString(applicationSettingsTable[DISABLE_AUTO_COVER_PAGE_KEY]));
                settingsFile.writeValue(APP_SETTINGS_SECTION_TITLE, USE_ALTERNATE_EMAIL_KEY, Convert.ToString(applicationSettingsTable[USE_ALTERNATE_EMAIL_KEY]));
                settingsFile.writeValue(APP_SETTINGS_SECTION_TITLE, ALTERNATE_EMAIL_KEY, (string)applicationSettingsTable[ALTERNATE_EMAIL_KEY]);
            }
            catch (Exception e)
            {
                Logger.log(LogType.ERROR, e.ToString());
                Console.Out.Write(e);
                MessageBox.Show("An error occurred while attempting to save your preferences\r\nyour settings may not have been correctly saved.", "Error Saving Preferences", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
		}

		/// <summary>
		/// Convert a delimited string into an array of bytes.
		/// </summary>
		/// <param name="str">The string to convert.</param>
		/// <returns>The array of bytes.</returns>
		public byte[] delimitedStringToByteArray( string str )
		{
			// An empty string splits into one empty part, and Convert.ToInt32 throws
			// FormatException on it, so callers check for "" before calling. Each part must parse
			// as an integer from 0 to 255, or Convert.ToByte throws OverflowException. For
			// example, "12;0;255" gives the bytes {12, 0, 255}.
			string[] parts = str.Split( ';' );
			byte[] result = new byte[parts.Length];
			for( int i = 0; i < parts.Length; i++ )
			{
				// The value goes through Int32 first, so text such as "-1" or "300" is parsed and
				// then rejected by Convert.ToByte.
				result[i] = Convert.ToByte( Convert.ToInt32( parts[i] ) );
			}
			return result;
		}

		/// <summary>
		/// Convert an array of bytes into a string.
		/// </summary>
		/// <param name="bytes">The array of bytes to convert.</param>
		/// <returns>The converted string.</returns>
		public string byteArrayToDelimitedString( byte[] bytes )
		{
			String[] parts = new String[bytes.Length];
			for( int i = 0; i < bytes.Length; i++ )
			{
				parts[i] = Convert.ToString( bytes[i] );
			}
			// This is the inverse of delimitedStringToByteArray: {12, 0, 255} becomes "12;0;255".
			// An empty array gives "", which the reader would reject, so callers write ""
			// themselves and skip the conversion.
			return String.Join( ";", parts );
		}

		/// <summary>
		/// Returns an html version of UserPreferences.
		/// </summary>
		/// <returns>The html version.</returns>
		public string ToHTMLString()
		{
			string s = ToString();
			// Only "\n" is replaced. The header line ends in "\r\n", so a "\r" comes before its
			// "<br>".
			return s.Replace( "\n", "<br>" );
		}

		/// <summary>
		/// Returns a string representation of UserPreferences.
		/// </summary>
		/// <returns>The string representation.</returns>
		public override string ToString()
		{
			// Only the header line uses "\r\n"; all other lines end in "\n", which ToHTMLString
			// relies on.
			string s = "User Settings:\r\n";
            s += "Host Name = " + (string)xmlrpcSettingsTable[HOST_NAME_KEY] + "\n";
            s += "Client Name = " + (string)xmlrpcSettingsTable[CLIENT_NAME_KEY] + "\n";
            s += "Client Password = " + (string)xmlrpcSettingsTable[CLIENT_PASSWORD_KEY] + "\n";
            s += "Referral Medium = " + (string)xmlrpcSettingsTable[REFERRAL_MEDIUM_KEY] + "\n";
			s += "Name = " + (string)accountSettingsTable[NAME_KEY] + "\n";
			s += "Business Name = " + (string)accountSettingsTable[BUSINESS_NAME_KEY] + "\n";
			s += "Email Address = " + (string)accountSettingsTable[EMAIL_ADDRESS_KEY] + "\n";
			s += "Username = " + (string)accountSettingsTable[USERNAME_KEY] + "\n";
			s += "Password = " + (string)accountSettingsTable[PASSWORD_KEY] + "\n";
			s += "Primary Phone = " + (string)accountSettingsTable[PRIMARY_PHONE_KEY] + "\n";
            s += "Primary Fax = " + (string)accountSettingsTable[PRIMARY_FAX_KEY] + "\n";
			s += "Top Up Amount Index = " + Convert.ToString( applicationSettingsTable[TOP_UP_AMOUNT_INDEX_KEY] ) + "\n";
			s += "Billing Name = " + (string)applicationSettingsTable[BILLING_NAME_KEY] + "\n";
			s += "Billing Address = " + (string)applicationSettingsTable[BILLING_ADDRESS_KEY] + "\n";
			s += "Billing City = " + (string)applicationSettingsTable[BILLING_CITY_KEY] + "\n";
			s += "Billing State = " + (string)applicationSettingsTable[BILLING_STATE_KEY] + "\n";
			s += "Billing Zip Code = " + (string)applicationSettingsTable[BILLING_ZIP_CODE_KEY] + "\n";
			s += "Update Check Interval = " + Convert.ToString( applicationSettingsTable[UPDATE_CHECK_INTERVAL_KEY] ) + "\n";
			s += "Last Update Check = " + Convert.ToString( applicationSettingsTable[LAST_UPDATE_CHECK_KEY] ) + "\n";
			s += "Use Default Country = " + Convert.ToString( applicationSettingsTable[USE_DEFAULT_COUNTRY_KEY] ) + "\n";
			s += "Default Country Index = " + Convert.ToString( applicationSettingsTable[DEFAULT_COUNTRY_INDEX_KEY] ) + "\n";
			s += "Disable Auto Cover Page = " + Convert.ToString( applicationSettingsTable[DISABLE_AUTO_COVER_PAGE_KEY] ) + "\n";
			s += "Use Alternate Email Address = " + Convert.ToString( applicationSettingsTable[USE_ALTERNATE_EMAIL_KEY] ) + "\n";
			s += "Alternate Email Address = " + Convert.ToString( applicationSettingsTable[ALTERNATE_EMAIL_KEY] ) + "\n";
			return s;
		}

        /// <summary>
        /// Sets or gets the XML-RPC Host Name.
        /// </summary>
        public string HostName
        {
            get { return (string)xmlrpcSettingsTable[HOST_NAME_KEY]; }
            set { xmlrpcSettingsTable[HOST_NAME_KEY] = value; }
        }

        /// <summary>
        /// Sets or gets the XML-RPC Client Name.
        /// </summary>
        public string ClientName
        {
            get { return (string)xmlrpcSettingsTable[CLIENT_NAME_KEY]; }
            set { xmlrpcSettingsTable[CLIENT_NAME_KEY] = value; }
        }

        /// <summary>
        /// Sets or gets the XML-RPC Client Password.
        /// </summary>
        public string ClientPassword
        {
            get { return (string)xmlrpcSettingsTable[CLIENT_PASSWORD_KEY]; }
            set { xmlrpcSettingsTable[CLIENT_PASSWORD_KEY] = value; }
        }

        public string ReferralMedium
        {
            get { return (string)xmlrpcSettingsTable[REFERRAL_MEDIUM_KEY]; }
            set { xmlrpcSettingsTable[REFERRAL_MEDIUM_KEY] = value; }
        }

		/// <summary>
		/// Sets or gets the user's name.
		/// </summary>
		public string Name
		{
			get { return (string)accountSettingsTable[NAME_KEY]; }
			set { accountSettingsTable[NAME_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets the user's business's name.
		/// </summary>
		public string BusinessName
		{
			get { return (string)accountSettingsTable[BUSINESS_NAME_KEY]; }
			set { accountSettingsTable[BUSINESS_NAME_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets the user's email address.
		/// </summary>
		public string EmailAddress
		{
			get { return (string)accountSettingsTable[EMAIL_ADDRESS_KEY]; }
			set { accountSettingsTable[EMAIL_ADDRESS_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets the user's username.
		/// </summary>
		public string Username
		{
			get { return (string)accountSettingsTable[USERNAME_KEY]; }
			set { accountSettingsTable[USERNAME_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets the user's password.
		/// </summary>
		public string Password
		{
			get { return (string)accountSettingsTable[PASSWORD_KEY]; }
			set { accountSettingsTable[PASSWORD_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets the user's primary phone.
		/// </summary>
		public string PrimaryPhone
		{
			get { return (string)accountSettingsTable[PRIMARY_PHONE_KEY]; }
			set { accountSettingsTable[PRIMARY_PHONE_KEY] = value; }
		}

        /// <summary>
        /// Sets or gets the user's primary fax.
        /// </summary>
        public string PrimaryFax
        {
            get { return (string)accountSettingsTable[PRIMARY_FAX_KEY]; }
            set { accountSettingsTable[PRIMARY_FAX_KEY] = value; }
        }
		
		/// <summary>
		/// Sets or gets the user's top up amount index.
		/// </summary>
		public int TopUpAmountIndex
		{
			// Convert is used because the stored value may be an Int32 from the defaults or from
			// the setter. It also turns a null into 0.
			get { return Convert.ToInt32(applicationSettingsTable[TOP_UP_AMOUNT_INDEX_KEY]); }
			set { applicationSettingsTable[TOP_UP_AMOUNT_INDEX_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets the user's billing name.
		/// </summary>
		public string BillingName
		{
			get { return (string)applicationSettingsTable[BILLING_NAME_KEY]; }
			set { applicationSettingsTable[BILLING_NAME_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets the user's billing address.
		/// </summary>
		public string BillingAddress
		{
			get { return (string)applicationSettingsTable[BILLING_ADDRESS_KEY]; }
			set { applicationSettingsTable[BILLING_ADDRESS_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets the user's billing city.
		/// </summary>
		public string BillingCity
		{
			get { return (string)applicationSettingsTable[BILLING_CITY_KEY]; }
			set { applicationSettingsTable[BILLING_CITY_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets the user's billing state.
		/// </summary>
		public string BillingState
		{
			get { return (string)applicationSettingsTable[BILLING_STATE_KEY]; }
			set { applicationSettingsTable[BILLING_STATE_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets the user's billing zip code.
		/// </summary>
		public string BillingZipCode
		{
			get { return (string)applicationSettingsTable[BILLING_ZIP_CODE_KEY]; }
			set { applicationSettingsTable[BILLING_ZIP_CODE_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets the update check interval.
		/// </summary>
		public int UpdateCheckInterval
		{
			// The table may hold an Int32 or a UInt32 here, depending on whether the value came
			// from the defaults or from the file.
			get { return Convert.ToInt32( applicationSettingsTable[UPDATE_CHECK_INTERVAL_KEY] ); }
			set { applicationSettingsTable[UPDATE_CHECK_INTERVAL_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets whether to use the user's default country.
		/// </summary>
		public bool UseDefaultCountry
		{
			get { return Convert.ToBoolean( applicationSettingsTable[USE_DEFAULT_COUNTRY_KEY] ); }
			set { applicationSettingsTable[USE_DEFAULT_COUNTRY_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets the user's default country index.
		/// </summary>
		public int DefaultCountryIndex
		{
			get { return Convert.ToInt32( applicationSettingsTable[DEFAULT_COUNTRY_INDEX_KEY] ); }
			set { applicationSettingsTable[DEFAULT_COUNTRY_INDEX_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets whether to disable the auto cover page insert.
		/// </summary>
		public bool DisableAutoCoverPage
		{
			get { return Convert.ToBoolean( applicationSettingsTable[DISABLE_AUTO_COVER_PAGE_KEY] ); }
			set { applicationSettingsTable[DISABLE_AUTO_COVER_PAGE_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets whether to use an alternate email address.
		/// </summary>
		public bool UseAltEmailAddress
		{
			get { return Convert.ToBoolean( applicationSettingsTable[USE_ALTERNATE_EMAIL_KEY] ); }
			set { applicationSettingsTable[USE_ALTERNATE_EMAIL_KEY] = value; }
		}
		
		/// <summary>
		/// Sets or gets the alternate email address.
		/// </summary>
		public string AltEmailAddress
		{
			get { return (string)applicationSettingsTable[ALTERNATE_EMAIL_KEY]; }
			set { applicationSettingsTable[ALTERNATE_EMAIL_KEY] = value; }
		}
		
		/// <summary>
		/// Sets the last update check date.
		/// </summary>
		public void setLastUpdateCheck( DateTime newTime )
		{
			// This stores Int64 ticks. One day is 864,000,000,000 ticks.
			applicationSettingsTable[LAST_UPDATE_CHECK_KEY] = newTime.Ticks;
		}
		
		/// <summary>
		/// Returns the last update check date.
		/// </summary>
		public DateTime getLastUpdateCheck()
		{
			// Convert.ToInt64 accepts both the Int64 set here and the UInt64 read from the file.
			return new DateTime( Convert.ToInt64( applicationSettingsTable[LAST_UPDATE_CHECK_KEY] ) );
		}
	}
}
