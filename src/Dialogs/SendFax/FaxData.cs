/*
 * Holds one process-wide copy of the fax being composed: files, recipient, country, cover letter,
 * and the prepared-fax and cost results. The first call to instance() builds it, reading defaults
 * from UserPreferences and starting two background threads that download the country list and the
 * supported file extensions from EvbeBexClient. SupportedCountries, isExtensionSupported and
 * waitForEverythingToDownload block on those threads with Join, so the country lookup methods wait
 * too, while getSupportedExtensions does not. reset clears the per-fax fields between faxes
 * without restarting the downloads.
 */
using Welveno.Datatypes;
using Welveno.Logging;
using Welveno.Preferences;
using Welveno.XMLRPC;
using Welveno.Enums;

using CookComputing.XmlRpc;

using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using System.Runtime.CompilerServices;


namespace Welveno.Dialogs.SendFax
{
    public class FaxData
    {
        /// <summary>
        /// The constructor and reset each use this as the single default cover letter comment.
        /// </summary>
        public static string DEFAULT_COVER_LETTER_COMMENTS = @"";

        // Singleton
        private static FaxData theInstance;

        private string[] fileList;

        private bool allowDuplicates;

        private string recipientName;

        private string recipientEmail;

        private string subject;

        private int countryIndex; // default of 0 for no country selected

        private string faxNumber;

        private string[] coverLetterComments;

        private bool disableCoverLetter;

        private Thread countryCodeDownloadThread;

        /// <summary>
        /// Written only by the country download thread; it stays null if that download throws, and
        /// it is read through SupportedCountries after a Join.
        /// </summary>
        private SupportedCountry[] supportedCountries;

        private Thread supportedExtensionsDownloadThread;

        /// <summary>
        /// Starts empty, so a read before the extension download finishes finds no entries;
        /// downloadExtensions replaces it with a new collection.
        /// </summary>
        private StringCollection supportedExtensions = new StringCollection();

        private PreparedFaxInfo preparedFaxInfo;

        private CalculatedFaxCost calculatedCost;    

        private FaxProgressEnum currentProgress;
        
        /// <summary>
        /// Private, so the only way to build it is instance(), which means the fields get
        /// preference defaults and the two download threads start once per process.
        /// </summary>
        private FaxData()
        {
            UserPreferences userPreferences = UserPreferences.instance();	       

            fileList = new String[0];
            allowDuplicates = false;
            countryIndex = userPreferences.UseDefaultCountry ? userPreferences.DefaultCountryIndex : 0;
            disableCoverLetter = userPreferences.DisableAutoCoverPage;
            coverLetterComments = new String[] {DEFAULT_COVER_LETTER_COMMENTS};
            this.CurrentProgress = FaxProgressEnum.READY_TO_UPLOAD;            

            // The threads start last, after every field has its default, and reset never restarts
            // them.
            countryCodeDownloadThread = new Thread(new ThreadStart(this.downloadCountries));
            countryCodeDownloadThread.Name = "Download Countries Threads";
            countryCodeDownloadThread.Start();
            supportedExtensionsDownloadThread = new Thread(new ThreadStart(this.downloadExtensions));
            supportedExtensionsDownloadThread.Name = "Supported Extensions Thread";
            supportedExtensionsDownloadThread.Start();

        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so two threads calling at once still
        /// get one instance and one pair of downloads.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static FaxData instance()
        {
            if (theInstance == null)
            {
                theInstance = new FaxData();
            }
            return theInstance;
        }

        /// <summary>
        /// Re-applies the preference defaults and empties the recipient fields. AllowDuplicates,
        /// PreparedFaxInfo, CalculatedCost and the downloaded lists keep their values.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void reset()
        {
            UserPreferences userPreferences = UserPreferences.instance();	       

            this.fileList = new string[0];
            countryIndex = userPreferences.UseDefaultCountry ? userPreferences.DefaultCountryIndex : 0;
            disableCoverLetter = userPreferences.DisableAutoCoverPage;
            coverLetterComments = new String[] {DEFAULT_COVER_LETTER_COMMENTS};
            this.CurrentProgress = FaxProgressEnum.READY_TO_UPLOAD;

            this.recipientEmail = "";
            this.recipientName = "";
            this.faxNumber = "";
            this.subject = "";

        }

        public FaxProgressEnum CurrentProgress
        {
            get
            {
                return this.currentProgress;
            }
            
            set
            {
                this.currentProgress = value;
            }
        }


        public SupportedCountry[] SupportedCountries
        {
            get
            {
                // Join blocks the caller until the country thread ends; after that it returns at
                // once. The result is null if the download failed.
                this.countryCodeDownloadThread.Join();
                return this.supportedCountries;
            }

        }

        public String[] FileList
        {
            get
            {
                return this.fileList;
            }
            set
            {
                this.fileList = value;
            }
        }

        public bool AllowDuplicates
        {
            get
            {
                return this.allowDuplicates;
            }
            set
            {
                this.allowDuplicates = value;
            }
        }
        
        public string RecipientName
        {
            get
            {
                return this.recipientName;
            }
            set
            {
                this.recipientName = value;
            }
        }
        
        public string RecipientEmail
        {
            get
            {
                return this.recipientEmail;
            }
            set
            {
                this.recipientEmail = value;
            }
        }
        
        public string Subject
        {
            get
            {
                return this.subject;
            }
            set
            {
                this.subject = value;
            }
        }
        
        public int CountryIndex
        {
            get
            {
                return this.countryIndex;
            }
            set
            {
                this.countryIndex = value;
            }
        }
        
        public string FaxNumber
        {
            get
            {
                return this.faxNumber;
            }
            set
            {
                this.faxNumber = value;
            }
        }
        
        public bool DisableCoverLetter
        {
            get
            {
                return this.disableCoverLetter;
            }
            set
            {
                this.disableCoverLetter = value;
            }
        }
        
        public string[] CoverLetterComments
        {
            get
            {
                return this.coverLetterComments;
            }
            set
            {
                this.coverLetterComments = value;
            }
        }

		public PreparedFaxInfo PreparedFaxInfo 
		{
			get
			{
				return this.preparedFaxInfo;
			}		
			set
			{
				this.preparedFaxInfo = value;
			}
		}

		public CalculatedFaxCost CalculatedCost 
		{
			get
			{
				return this.calculatedCost;
			}		
			set
			{
				this.calculatedCost = value;
			}
		}

        /// <summary>
        /// Picks the country whose code prefixes the number, e.g. "+44..." matches code 44, and
        /// sets countryIndex to it. Code 1 is shared by several countries, so among them the one
        /// whose name contains "states" wins, else the first of them. Waits for the country
        /// download; returns null when it failed.
        /// </summary>
        public SupportedCountry SelectSupportedCountryFromFaxNumber(string faxNumber)
        {
            if ((faxNumber == null) || (faxNumber.Equals(String.Empty)) || (this.SupportedCountries == null))
            {
                return null;
            }

            int matchIndex = 0;
            SupportedCountry match = null;
            SupportedCountry supportedCountryToTest = null;

            // When nothing matches, null is returned and countryIndex is left unchanged.
            for(int i = 0; i < this.supportedCountries.Length; ++i) 
            {
                supportedCountryToTest = this.supportedCountries[i];
                if (faxNumber.StartsWith("+" + supportedCountryToTest.CountryCode))
                {
                    // Set before the code-1 check; for code 1 it is set again below to the hit
                    // that is returned.
                    this.countryIndex = i;
                    // Non-1 codes return the first country, in list order, whose prefix matches.
                    // Code-1 hits don't return, so a later longer code such as 1264 that also
                    // prefixes the number still wins. For example, with Canada then United States,
                    // both code 1, "+1555" picks Canada first, then United States replaces it
                    // because its name contains "states", so countryIndex ends at 1.
                    if (supportedCountryToTest.CountryCode != 1)
                    {
                        return supportedCountryToTest;
                    }
                    else if ((match == null) || (supportedCountryToTest.Country.ToLower().IndexOf("states") >= 0))
                    {
                        matchIndex = i;
                        match = supportedCountryToTest;
                    }
                }
            }

            if (match != null)
            {
                this.countryIndex = matchIndex;
                return match;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Matches case-insensitively and sets countryIndex on a hit; returns null for empty input,
        /// no match or a failed download. Waits for the country download.
        /// </summary>
        public SupportedCountry SelectSupportedCountryFromISOCode(string isoCode)
        {
            if ((isoCode == null) || (isoCode.Equals(String.Empty)) || (this.SupportedCountries == null))
            {
                return null;
            }
            else
            {
                isoCode = isoCode.ToLower();
            }

            for(int i = 0; i < this.supportedCountries.Length; ++i) 
            {
                SupportedCountry supportedCountry = this.supportedCountries[i];

                // Entries with a null ISOCode are skipped, and the first match in list order wins.
                if ((supportedCountry.ISOCode != null) && (isoCode.Equals(supportedCountry.ISOCode.ToLower())))
                {
                    this.countryIndex = i;
                    return supportedCountry;
                }
            }

            return null;
        }

        /// <summary>
        /// Goes through SupportedCountries, so this call waits for the country download; returns
        /// null when it failed.
        /// </summary>
        public SupportedCountry getCountryFromId(Int32 id) 
        {
            SupportedCountry[] countries = SupportedCountries;
            if (countries == null)
            {
                return null;
            }

            // Linear search that returns the first country with that id, or null when none has it.
            foreach(SupportedCountry country in countries) 
            {
                if (country.CountryId == id) 
                {
                    return country;
                }
            }
            return null;
        }

        public bool isExtensionSupported(string extension)
        {
            // Only the argument is lowercased, so it matches stored entries that are in lowercase.
            // A null extension throws NullReferenceException.
            this.supportedExtensionsDownloadThread.Join();
            return this.supportedExtensions.Contains(extension.ToLower());
        }

		/// <summary>
		/// Runs on the extension download thread. It fills the collection with the conversion
		/// extensions, then the preferred ones, and keeps any duplicates. Any exception is logged
		/// and swallowed.
		/// </summary>
		private void downloadExtensions()
		{
			try
			{
				XmlRpcStruct extensions = EvbeBexClient.Instance.getSupportedFileExtensions();
				
				
				// The new collection is assigned before it is filled. getSupportedExtensions does
				// not Join, so a call made before this thread ends may see it empty or partly
				// filled. If a later step throws, the collection keeps what was added so far.
				this.supportedExtensions = new StringCollection();
				// XML-RPC arrays arrive as an Array of objects, and the foreach casts each element
				// to string.
				Array convExts = (Array) extensions["ConversionExtensions"];
				foreach(string ext in convExts)
				{
					this.supportedExtensions.Add(ext);
				}

				Array preferredExts = (Array) extensions["PreferredExtensions"];
				foreach(string ext in preferredExts)
				{
					this.supportedExtensions.Add(ext);
				}
			}
			catch(Exception e)
			{
				SubmitError.LogError(e);
			}
		}

		/// <summary>
		/// Runs on the country download thread. It keeps only entries whose own Status is
		/// SUCCESSFUL and drops the others.
		/// </summary>
		private void downloadCountries()
		{
			try
			{
                XmlRpcStruct[] countryCodeList = EvbeBexClient.Instance.getSupportedCountryList();

                ArrayList supportedCountriesList = new ArrayList();
                foreach(XmlRpcStruct country in countryCodeList)
                {
                    if (Convert.ToInt32(country["Status"]) == (int) XmlRpcStatusEnum.SUCCESSFUL)
                    {
                        supportedCountriesList.Add(new SupportedCountry(country));
                    }
                }

                // The field is assigned only after the whole list is built, so on an exception it
                // stays null and the lookup methods return null.
                this.supportedCountries = new SupportedCountry[supportedCountriesList.Count];
                supportedCountriesList.CopyTo(this.supportedCountries);
            } 
			catch (Exception ex)
			{
				SubmitError.LogError(ex);
			}
		}

		/// <summary>
		/// The lowercase name makes this a separate method; it does not override Object.ToString.
		/// </summary>
		public String toString()
		{           
			return "";
		}

		public StringCollection getSupportedExtensions()
		{
			// Returns the live collection without waiting for the download.
			return this.supportedExtensions;
		}

		/// <summary>
		/// Waits for the extension thread and then the country thread. If a Join throws, the error
		/// is logged and printed, and the method returns even though the downloads may still be
		/// running.
		/// </summary>
		public void waitForEverythingToDownload()
		{
			try
			{
				this.supportedExtensionsDownloadThread.Join();
				this.countryCodeDownloadThread.Join();
			}
			catch(Exception e)
			{
                Logger.log(LogType.ERROR, e.ToString());

                Console.WriteLine(e);
			}
		}
    }
}
