using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace Zenmetor.DynamicContentPipeline
{
    /// <summary>
    /// Conveniently stores URL paths usually used to access the dynamically updated content, also allowing URL path modification.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1057", Justification="Use of string arrays as parameter types is required in some cases")]
    public class ContentLayout
    {
        /// <summary>
        /// Stores a string that overrides the default-detected platform directory as in <see cref="ContentLayout.platformDirectory"/>
        /// </summary>
        private static string overridenPlatformDirectory;

        /// <summary>
        /// The base URLs used to access the dynamic content files.
        /// </summary>
        private string[] baseUrls;

        /// <summary>
        /// The default name used to identify Asset Bundles index files.
        /// </summary>
        private string assetBundlesIndexName;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="baseUrl"> The base URL used to access the dynamic content files. 
        /// Any method that manipulates this layout will append its given parameters as subdirectory names to copies of this parameter and return them in a string array in the same order of this parameter.
        /// It is assumed that a trailing forward slash at the end of this parameter doesn't imply in an different URL,
        /// i.e. <c>http://www.MyBaseUrl.com</c> == <c>http://www.MyBaseUrl.com/</c>.
        /// </param>
        public ContentLayout(string baseUrl) : this(baseUrl, null)
        {
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="baseUrls"> Takes every string value in the given string array as a stand alone base URL.
        /// Any method that manipulates this layout will append its given parameters as subdirectory names to copies of the every value in this parameter and return them in a string array in the same order of the given element,
        /// i.e. <c>['http://www.MyBaseUrl.com', 'www.MyBaseUrl2.com/']</c> ==> <c>['http://www.MyBaseUrl.com/subDir1/', 'www.MyBaseUrl2.com/subDir1/']</c>
        /// It is assumed that a trailing forward slash at the end of any element of this parameter doesn't imply in an different URL,
        /// i.e. <c>http://www.MyBaseUrl.com</c> == <c>http://www.MyBaseUrl.com/</c>.
        /// </param>
        public ContentLayout(string[] baseUrls) : this(baseUrls, null)
        {
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="baseUrl"> The base URL used to access the dynamic content files. 
        /// Any method that manipulates this layout will append its given parameters as subdirectory names to copies of this parameter and return them in a string array in the same order of this parameter.
        /// It is assumed that a trailing forward slash at the end of this parameter doesn't imply in an different URL,
        /// i.e. <c>http://www.MyBaseUrl.com</c> == <c>http://www.MyBaseUrl.com/</c>.
        /// </param>
        /// <param name="assetBundlesIndexName"> Sets the default name used to identify Asset Bundles index files inside the <c>AssetBundles</c> directory contained by this layout.</param>
        public ContentLayout(string baseUrl, string assetBundlesIndexName) : this(new string[] { baseUrl }, assetBundlesIndexName)
        {
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="baseUrls"> An array of strings composed of a series of base URLs. 
        /// Any method that manipulates this layout will append its given parameters as subdirectory names to copies of every element of this parameter and return them in a string array in the same order of the given element,
        /// i.e. <c>['http://www.MyBaseUrl.com', 'www.MyBaseUrl2.com/']</c> ==> <c>['http://www.MyBaseUrl.com/subDir1/', 'www.MyBaseUrl2.com/subDir1/']</c>
        /// It is assumed that a trailing forward slash at the end of any element of this parameter doesn't imply in an different URL,
        /// i.e. <c>http://www.MyBaseUrl.com</c> == <c>http://www.MyBaseUrl.com/</c>.
        /// </param>
        /// <param name="assetBundlesIndexName"> Sets the default name used to identify Asset Bundles index files inside the <c>AssetBundles</c> directory contained by this layout.</param>
        public ContentLayout(string[] baseUrls, string assetBundlesIndexName)
        {
            // A null array becomes an empty one, so the instance methods return empty arrays
            // rather than null. A null string given to the single-URL constructors still becomes a
            // one-element array holding null, and Concat later treats that element as an empty
            // string.
            this.baseUrls = (baseUrls != null ? baseUrls : new string[0]);
            this.assetBundlesIndexName = assetBundlesIndexName;
        }

        /// <inheritdoc cref="ContentLayout.Append(string[])"/>
        static public string Concat(string baseUrl, params string[] subdirectoryNames)
        {
            // The wrapping array is never null, so Concat returns an array of exactly one element
            // and indexing it at zero cannot fail.
            return ContentLayout.Concat(new string[] { baseUrl }, subdirectoryNames)[0];
        }

        /// <summary>
        /// Takes every string value in the given string array as a stand alone base URL.
        /// Will append the given URL building parameters to each element of the given string array as they were prefixes and will return the new array in the same order of the given one,
        /// i.e. <c>['http://www.MyBaseUrl.com', 'www.MyBaseUrl2.com/'] , ['subDir1']</c> ==> <c>['http://www.MyBaseUrl.com/subDir1/', 'www.MyBaseUrl2.com/subDir1/']</c>
        /// </summary>
        /// <param name="baseUrls"> An array of base URLs. Every base URL in it will used to compute the full URL.
        /// It is assumed that a trailing forward slash at the end of any element of this parameter doesn't imply in an different URL,
        /// i.e. <c>http://www.MyBaseUrl.com</c> == <c>http://www.MyBaseUrl.com/</c>.
        /// </param>
        /// <param name="subdirectoryNames">Every element of this array will be appended in order of position and all of them separed by a forward slash used to identify subdirectories.</param>
        /// <returns> Returns a copy of the given base URls array with the given URL building parameters as suffixes. 
        /// Every ending forward slash of the bae URL will be effectively ignored in the final URL, i.e. <c>http://www.MyBaseUrl.com</c> == <c>http://www.MyBaseUrl.com/</c></returns>
        static public string[] Concat(string[] baseUrls, params string[] subdirectoryNames)
        {
            // A null base array yields null, not an empty array. Callers of the static methods
            // must check for that.
            string[] fullUrls = null;
            if (baseUrls != null) 
            {
                // With no subdirectory names, each result is just its base URL with trailing
                // slashes removed.
                string subUrl = string.Empty;
                if (subdirectoryNames != null && subdirectoryNames.Length > 0)
                {
                    StringBuilder concatenatedPath = new StringBuilder();
                    foreach (string dirName in subdirectoryNames) 
                    {
                        // A null name is skipped entirely and adds no separator.
                        if (dirName != null)
                        {
                            concatenatedPath.Append('/');
                            concatenatedPath.Append(dirName.TrimEnd('/'));
                        }
                    }
                    // The suffix is built once and shared by every base URL, so all results differ
                    // only in their base.
                    subUrl = concatenatedPath.ToString();
                }

                // The result keeps the length and order of the input, so index i of the output
                // always corresponds to index i of the input.
                fullUrls = new string[baseUrls.Length];
                for (int i = 0; i < baseUrls.Length; ++i) 
                {
                    fullUrls[i] = (baseUrls[i] ?? string.Empty).TrimEnd('/') + subUrl;
                }
            }
            return fullUrls;
        }

        /// <summary>
        /// Creates a copy of the given string array storing one forced-update file URL per-device,
        /// segregated by a common platform directory between all URLs in the returned array<see cref="ContentLayout.platformDirectory"/>.
        /// </summary>
        /// <param name="baseUrls">An array of base URLs. Every base URL in it will used to compute the full URL to the forced-update file.
        /// It is assumed that a trailing forward slash at the end of any element of this parameter doesn't imply in an different URL,
        /// i.e. <c>http://www.MyBaseUrl.com</c> == <c>http://www.MyBaseUrl.com/</c>.
        /// </param>
        /// <returns>Returns a copy of the given base URls array with the relative paths to the forced-update file as suffixes,
        /// returning one URL per-device, i.e. every single URL in the returned array will point to the expected forced-update files location for different devices.
        /// Every ending forward slash of the bae URL will be effectively ignored in the final URL, i.e. <c>http://www.MyBaseUrl.com</c> == <c>http://www.MyBaseUrl.com/</c></returns>
        static public string[] CreateUrlToForcedUpdate(params string[] baseUrls)
        {
            // Null input gives null output. An empty input gives an empty array.
            string[] urlsToForcedUpdate = null;
            if (baseUrls != null)
            {
                urlsToForcedUpdate = new string[baseUrls.Length];
                for (int i = 0; i < baseUrls.Length; ++i)
                {
                    // platformDirectory is read again for each element. Changing the static
                    // override while this loop runs could give mixed platforms in the result.
                    urlsToForcedUpdate[i] = ContentLayout.Concat(baseUrls[i], ContentLayout.platformDirectory, "ForcedUpdate.xml");
                }
            }
            return urlsToForcedUpdate;
        }

        /// <summary>
        /// Creates a copy of the given string array storing one AB testing file URL per-device,
        /// segregated by a common platform directory and by a build tag directory between all URLs in the returned array <see cref="ContentLayout.platformDirectory"/> <see cref="ContentLayout.buildTagDirectory"/>.
        /// </summary>
        /// <param name="baseUrls">An array of base URLs. Every base URL in it will used to compute the full URL to the AB testing file.
        /// It is assumed that a trailing forward slash at the end of any element of this parameter doesn't imply in an different URL,
        /// i.e. <c>http://www.MyBaseUrl.com</c> == <c>http://www.MyBaseUrl.com/</c>.
        /// </param>
        /// <returns>Returns a copy of the given base URls array with the relative paths to AB testing file as suffixes,
        /// returning one URL per-device, i.e. every single URL in the returned array will point to the expected AB testing file location for different devices.
        /// Every ending forward slash of the bae URL will be effectively ignored in the final URL, i.e. <c>http://www.MyBaseUrl.com</c> == <c>http://www.MyBaseUrl.com/</c></returns>
        static public string[] CreateUrlToABTesting(params string[] baseUrls)
        {
            // Null input gives null output, the same as the forced-update variant.
            string[] urlsToABTesting = null;
            if (baseUrls != null)
            {
                urlsToABTesting = new string[baseUrls.Length];
                for (int i = 0; i < baseUrls.Length; ++i)
                {
                    urlsToABTesting[i] = ContentLayout.Concat(baseUrls[i], ContentLayout.platformDirectory, ContentLayout.buildTagDirectory, "ABTesting.xml");
                }
            }
            return urlsToABTesting;
        }

        /// <summary>
        /// Creates a copy of the given string array storing default Asset Bundles index file URLs per-device,
        /// segregated by a common platform directory and by a build tag directory between all URLs in the returned array.
        /// </summary>
        /// <param name="baseUrls">An array of base URLs. Every base URL in it will used to compute the full URL to the AB testing file.
        /// It is assumed that a trailing forward slash at the end of any element of this parameter doesn't imply in an different URL,
        /// i.e. <c>http://www.MyBaseUrl.com</c> == <c>http://www.MyBaseUrl.com/</c>.
        /// </param>
        /// <returns>Returns a copy of the given base URls array with the relative paths to the default Asset Bundle index file,
        /// returning one URL per-device, i.e. every single URL in the returned array will point to the expected Asset Bundle index file location for different devices.
        /// Every ending forward slash of the bae URL will be effectively ignored in the final URL, i.e. <c>http://www.MyBaseUrl.com</c> == <c>http://www.MyBaseUrl.com/</c></returns>
        static public string[] CreateUrlToAssetBundlesByDefault(string assetBundlesIndexName, params string[] baseUrls)
        {
            string[] urlsToDefaultAssetBundles = null;
            // A null or empty index name makes the result null even when base URLs are given. An
            // instance built without an index name therefore gets null from
            // GetUrlToAssetBundlesByDefault.
            if (!string.IsNullOrEmpty(assetBundlesIndexName) && baseUrls != null)
            {
                urlsToDefaultAssetBundles = new string[baseUrls.Length];
                for (int i = 0; i < baseUrls.Length; ++i)
                {
                    urlsToDefaultAssetBundles[i] = ContentLayout.Concat(baseUrls[i], ContentLayout.platformDirectory, ContentLayout.buildTagDirectory, "AssetBundles", assetBundlesIndexName);
                }
            }
            return urlsToDefaultAssetBundles;
        }

        /// <summary>
        /// Gets or sets a strings that Individualizes the devices platform directory, which often is used between all URLs in the returned array implying in common static method <see cref="ContentLayout.CreateUrlToForcedUpdate"/>, <see cref="ContentLayout.CreateUrlToAssetBundlesByDefault(string, string[])"/>
        /// and <see cref="ContentLayout.CreateUrlToABTesting(string[])"/>, and the non-static method <see cref="ContentLayout.GetUrlToForcedUpdate"/>, <see cref="ContentLayout.GetUrlToAssetBundlesByDefault"/>
        /// and <see cref="ContentLayout.GetUrlToABTesting"/>
        /// </summary>
        /// <returns>Returns the overriding platform directory when it is not <c>null</c>.
        /// Otherwise this function relies on <see cref="UnityEngine.Application.platform"/> to detect the runtime device,
        /// platform values: <c>RuntimePlatform.Android</c> to "android", <c>RuntimePlatform.IPhonePlayer</c> to "ios",
        /// <c>RuntimePlatform.OSXPlayer</c> to "mac",
        /// <c>RuntimePlatform.WindowsPlayer</c> to "win",
        /// platform default: "" (empty string).
        /// </returns>
        static public string platformDirectory
        {
            set
            {
                // The override is static, so it changes URLs for every instance and every static
                // method. Setting it to null restores detection from the runtime platform.
                ContentLayout.overridenPlatformDirectory = value;
            }
            get
            {
                // Only null falls through to detection. An empty string is returned as the
                // override, so it suppresses detection.
                if (ContentLayout.overridenPlatformDirectory != null)
                {
                    return ContentLayout.overridenPlatformDirectory;
                }

                // Any runtime platform not listed below, the editor included, keeps this empty
                // value.
                string platformDir = string.Empty;

                switch (UnityEngine.Application.platform)
                {
                    case UnityEngine.RuntimePlatform.Android:
                        platformDir = "android";
                        break;
                    case UnityEngine.RuntimePlatform.IPhonePlayer:
                        platformDir = "ios";
                        break;
                    case UnityEngine.RuntimePlatform.OSXPlayer:
                        platformDir = "mac";
                        break;
                    case UnityEngine.RuntimePlatform.WindowsPlayer:
                        platformDir = "win";
                        break;
                }

                return platformDir;
            }
        }
        
        /// <summary>
        /// Gets a string that uniquely identifies the application.
        /// This will be the value of <see cref="Zenmetor.UnityBuildSystem.BuildInfo.buildTag" /> used when building the application.
        /// </summary>
        static public string buildTagDirectory
        {
            get
            {
                // The build tag is passed through unchanged and becomes a path segment. A null tag
                // is skipped by Concat, while any slashes inside it are kept.
                return Zenmetor.UnityBuildSystem.BuildInfo.buildTag;
            }
        }

        /// <summary>
        /// Wrapper method around <see cref="ContentLayout.Concat(string[], string[])"/> considering the <see cref="ContentLayout.baseUrls"/> array.
        /// </summary>
        /// <param name="subdirectoryNames">Every element of this array will be appended in order of position and all of them separed by a forward slash used to identify subdirectories.</param>
        /// <returns>Returns a copy of <see cref="ContentLayout.baseUrls"/>, see <see cref="ContentLayout.Concat(string[], string[])" />.</returns>
        public string[] Append(params string[] subdirectoryNames) {
            // baseUrls is never null after construction, so this always returns an array, which is
            // empty when no base URLs were given.
            return ContentLayout.Concat(this.baseUrls, subdirectoryNames);
        }

        /// <summary>
        /// Computes the URl to forced-update file from <see cref="ContentLayout.baseUrls"/> property along with the subdirectories particle <see cref="ContentLayout.platformDirectory"/> as it was added on top
        /// of <see cref="ContentLayout.baseUrls"/> values.
        /// </summary>
        /// <returns>An array with each element representing a full URL to the forced update file for his respective value in the <see cref="ContentLayout.baseUrls"/> property.</returns>
        public string[] GetUrlToForcedUpdate() {
            // baseUrls is never null here, so the result is an array with one URL per base URL.
            return ContentLayout.CreateUrlToForcedUpdate(this.baseUrls);
        }
        /// <summary>
        /// Computes the URl to AB testing file from <see cref="ContentLayout.baseUrls"/> property along with the subdirectories particle <see cref="ContentLayout.platformDirectory"/> as it was added on top
        /// of <see cref="ContentLayout.baseUrls"/> values.
        /// </summary>
        /// <returns>An array with each element representing a full URL to the AB testing file for his respective value in the <see cref="ContentLayout.baseUrls"/> property.</returns>
        public string[] GetUrlToABTesting() {
            return ContentLayout.CreateUrlToABTesting(this.baseUrls);
        }
        /// <summary>
        /// Computes the URl to Asset Bundles index file implied from <see cref="ContentLayout.baseUrls"/> property along with the subdirectories particle <see cref="ContentLayout.platformDirectory"/> as it was added on top
        /// of <see cref="ContentLayout.baseUrls"/> values.
        /// </summary>
        /// <returns>An array with each element representing a full URL to Asset Bundles index file for his respective value in the <see cref="ContentLayout.baseUrls"/> property.</returns>
        public string[] GetUrlToAssetBundlesByDefault() {
            // This passes the index name stored at construction, and returns null when that name
            // was null or empty.
            return ContentLayout.CreateUrlToAssetBundlesByDefault(this.assetBundlesIndexName, this.baseUrls);
        }
    }
}
