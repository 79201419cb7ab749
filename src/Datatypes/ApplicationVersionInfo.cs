/*
 * Turns an XML-RPC reply struct into a version record holding a download link and the latest
 * version string. toApplicationVersionInfo reads the status entry, and on success copies the
 * download and version entries with a null error. On any other status it marks the result FAILED,
 * stores fixed placeholder text in both fields and keeps the reply's error entry.
 */
using System;
using Welveno.Enums;

namespace Welveno.Datatypes
{
    public class ApplicationVersionInfo : XmlRpcDataTypeBase 
    {
        private const string HTTP_DOWNLOAD_KEY = "HTTPDownload";
        private const string LATEST_VERSION_KEY = "Version";

        private string downloadUrl;
        private string latestVersion;
        
        /// <summary>
        /// Stores the values as given; status and error are fields inherited from the base type.
        /// </summary>
        public ApplicationVersionInfo(XmlRpcStatusEnum status, string downloadUrl, string latestVersion, string error)
        {
            this.status = status;
            this.downloadUrl = downloadUrl;
            this.latestVersion = latestVersion;
            this.error = error;
        }

        public static ApplicationVersionInfo toApplicationVersionInfo(CookComputing.XmlRpc.XmlRpcStruct xmlRpcStruct)
        {
            XmlRpcStatusEnum statusParam;
            string errorParam, downloadUrlParam, latestVersionParam;
            // Any status other than SUCCESSFUL counts as failure, not just FAILED; Convert.ToInt32
            // accepts the status whether it arrives as an int or a numeric string.
            if (Convert.ToInt32(xmlRpcStruct[STATUS_KEY]) == (int) XmlRpcStatusEnum.SUCCESSFUL)
            {
                statusParam = XmlRpcStatusEnum.SUCCESSFUL;
                downloadUrlParam = (string)xmlRpcStruct[HTTP_DOWNLOAD_KEY];
                latestVersionParam = (string)xmlRpcStruct[LATEST_VERSION_KEY];
                errorParam =null;
            }
            else
            {
                statusParam = XmlRpcStatusEnum.FAILED;
                // On failure both fields hold fixed text rather than null, so a failed reply
                // always yields non-null DownloadUrl and LatestVersion.
                downloadUrlParam = "Not available";
                latestVersionParam = "Error retrieving latest version";
                errorParam = (string)xmlRpcStruct[ERROR_KEY];
            }
            return new ApplicationVersionInfo(statusParam,
                                                downloadUrlParam,
                                                latestVersionParam,
                                                errorParam);
        }

        public string DownloadUrl
        {
            get { return downloadUrl; }
            set { downloadUrl = value; }
        }

        public string LatestVersion
        {
            get { return latestVersion; }
            set { latestVersion = value; }
        }
    }
}
