/*
 * Starts the core from an XML configuration, either read from a file or passed as an element, then
 * hands a license to the inherited LoadServices. Each start path first registers the given log
 * appenders with LogManager, then sets _config and _loadModules before LoadServices runs. The
 * synchronous paths verify the license on a worker task and block on its result. A calling
 * assembly whose name contains "Connect.Builder" skips the license file and yields a null license.
 * StartAsync skips verification and passes null.
 */
using System;

namespace Connect.Core
{
    using Connect.Licensing;
    using Connect.Tools;
    using Connect.Tools.Logging;
	using System.Reflection;
	using System.Xml.Linq;
    using System.Threading.Tasks;
    using System.IO;

    public class ConnectCore : ConnectCoreBase
    {
        public void Start(string configFileName, string licenseFileName, params ILogAppender[] appender)
        {
            if (appender != null)
            {
                foreach (ILogAppender logAppender in appender)
                {
                    LogManager.AddLogAppender(logAppender);
                }
            }
            if (!File.Exists(configFileName))
            {
                // Checked up front so a missing path gives a message naming the configuration
                // file.
                throw new FileNotFoundException("Configuration file '" + configFileName + "' was not found!");
            }
            XDocument doc = XDocument.Load(configFileName, LoadOptions.PreserveWhitespace);
            this._config = doc.Root;
            this._loadModules = true;
            // An empty assembly name never matches the development check, so this path always
            // reads the license file.
            Task<License> task = VerifyLicenseAsync(licenseFileName, string.Empty);
            // Result blocks until verification finishes; any exception from it surfaces wrapped in
            // an AggregateException, and LoadServices does not run.
            LoadServices(task.Result);
        }


        public void Start(XElement config, string licenseFileName)
        {
            this.Start(config, licenseFileName, true, null);
        }


        public void Start(XElement config, string licenseFileName, params ILogAppender[] appender)
        {
            this.Start(config, licenseFileName, true, appender);
        }


        public void Start(XElement config, string licenseFileName, bool loadModules, params ILogAppender[] appender)
        {
            if (appender != null)
            {
                foreach (ILogAppender logAppender in appender)
                {
                    LogManager.AddLogAppender(logAppender);
                }
            }
            this._config = config;
            this._loadModules = loadModules;
            // The name of the assembly whose code called this method decides whether the
            // development shortcut applies.
            string callingAssemblyName = Assembly.GetCallingAssembly().FullName;
            Task<License> task = this.VerifyLicenseAsync(licenseFileName, callingAssemblyName);
            LoadServices(task.Result);
        }


        public async Task StartAsync(XElement config, string licenseFileName, bool loadModules = true, params ILogAppender[] appender)
        {
            await Task.Run(() =>
            {
                if (appender != null)
                {
                    foreach (ILogAppender logAppender in appender)
                    {
                        LogManager.AddLogAppender(logAppender);
                    }
                }
                this._config = config;
                this._loadModules = loadModules;
                // No license is verified here; LoadServices receives null, the same value the
                // development shortcut produces.
                LoadServices(null);
            });
        }

        /// <summary>
        /// Verify the license async.
        /// </summary>
        /// <param name="licenseFileName"></param>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        private Task<License> VerifyLicenseAsync(string licenseFileName, string assemblyName)
        {
            return VerifyLicenseImpl(licenseFileName, assemblyName);
        }

        private async Task<License> VerifyLicenseImpl(string licenseFileName, string assemblyName)
        {
            return await Task.Run(() =>
            {
                if (DevelopmentMode(assemblyName))
                {
                    return null;
                }             
                if (!File.Exists(licenseFileName))
                {
                    throw new FileNotFoundException("License file '" + licenseFileName + "' was not found!");
                }
                // The stream is closed once the license is loaded and checked. Logging comes
                // before VerifyLicense, so the used license is logged even when the check throws.
                using (FileStream licFileStream = File.Open(licenseFileName, FileMode.Open))
                {
                    License lic = License.Load(licFileStream);
                    this._logger.Info("Used License: " + lic.ToShortString());
                    this.VerifyLicense(lic);
                    return lic;
                }
            });            
        }


        private bool DevelopmentMode(string assemblyName)
        {
            try
            {
                // A null assemblyName throws here; the catch logs it and returns false, so
                // verification falls back to the license file.
                if (assemblyName.Contains("Connect.Builder"))
                {
                    this._logger.Info("Using development license!");
                    return true;
                }
            }
            catch (Exception ex)
            {
                this._logger.Error("Error checking development mode!", ex);
                return false;
            }

            return false;
        }
    }
}
