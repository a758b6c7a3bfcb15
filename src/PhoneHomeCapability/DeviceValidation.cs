/*
 * Runs an external diagnostic tool in validate mode for devices and stores the outcome on each
 * Asset's DiagnosticStatus. Every public entry point narrows its input to a list of assets or a
 * single asset and passes each one to ValidateDevice. ValidateDevice saves an in-progress status
 * first and then the mapped result. RunDiagnosticTool is public for collect runs as well: it picks
 * credentials, builds a quoted command line, waits for the process and maps its exit code to a
 * ProgressDetail. Failures are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PhoneHomeCapability.DataContracts;
using Torritix.Services.Ph.Ome.Persistence;
using Torritix.Services.PHome.Common;
using Torritix.Services.PHome.Log;
using Torritix.Services.PHome.Log.Enums;
using Torritix.Services.PHome.Objects.Persistable;
using Torritix.Services.PHome.Setting;

namespace PhoneHomeCapability
{
    /// <summary>
    /// Checks the credentials of devices with the diagnostic tool and keeps the outcome as their
    /// diagnostic status
    /// </summary>
    public class DeviceValidation
    {
        #region Fields
        /// <summary>
        /// First word of the tool's command line, written before any option.
        /// </summary>
        private const string VALIDATE_MODE = "validate";
        /// <summary>
        /// Returned by GetPropertyName and compared in RunDiagnosticTool to choose between the
        /// --community and --enable options.
        /// </summary>
        private const string COMMUNITY_STRING = "CommunityString";
        private const string ENABLE_PASSWORD = "EnablePassword";
        #endregion

        /// <summary>
        /// Shared instance; the class holds no mutable state, only constants.
        /// </summary>
        public static DeviceValidation Instance { get; } = new DeviceValidation();

        #region Validation
        /// <summary>
        /// A null list is treated as empty. Devices run one after another, each waiting for its
        /// tool process. One device failing does not stop the rest, because ValidateDevice catches
        /// its own exceptions.
        /// </summary>
        public void ValidateNewAddedDevices(List<Asset> assets)
        {
            foreach (var asset in assets ?? new List<Asset>())
            {
                ValidateDevice(asset);
            }
        }

        /// <summary>
        /// Validates every device of the credential's model
        /// </summary>
        public void ValidateDefaultCredential(DiagnosticCredentials credential)
        {
            // The enum name serves as the model name: a Compellent credential selects assets whose
            // DeviceModel.Name is "Compellent". Assets without a model are skipped.
            string modelName = credential.CredentialType.ToString();
            ValidateNewAddedDevices(PersistenceManager.GetInstance().Get<Asset>().Where(asset => asset.DeviceModel != null && asset.DeviceModel.Name == modelName).ToList());
        }

        public void ValidateIndividualCredential(DiagnosticCredentials credential, string serviceTag)
        {
            Asset asset = PersistenceManager.GetInstance().GetAssetForServiceTag(serviceTag);
            // An unknown tag is only logged; no asset status changes.
            if (asset == null)
            {
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, string.Format("No device with the service tag {0} to validate.", serviceTag));
                return;
            }
            ValidateDevice(asset);
        }

        private void ValidateDevice(Asset asset)
        {
            try
            {
                PersistenceManager pm = PersistenceManager.GetInstance();
                // Saved before the tool runs, so readers of the asset see validation in progress
                // during the wait on the process.
                asset.DiagnosticStatus = ProgressDetail.ValidatingCredentials.ToString();
                pm.Update<Asset>(asset);
                // RunDiagnosticTool reports its own failures as FailedToCollectTheLogs instead of
                // throwing. If the second Update throws, the asset keeps the in-progress status
                // and only the log records it.
                asset.DiagnosticStatus = RunDiagnosticTool(asset, VALIDATE_MODE, null).ToString();
                pm.Update<Asset>(asset);
            }
            catch (Exception ex)
            {
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, string.Format("Could not validate the device {0}: {1}", asset.ServiceTag, ex.Message));
            }
        }
        #endregion

        #region Diagnostic tool
        /// <summary>
        /// Runs the diagnostic tool ("validate" or "collect") for the device with the credentials it uses.
        /// Exit 0 gives ValidCredentials, 1 InvalidCredentials, 2 DeviceNotReachable, anything else FailedToCollectTheLogs.
        /// </summary>
        /// <param name="outputFile">The file that collect writes, or null</param>
        public ProgressDetail RunDiagnosticTool(Asset asset, string mode, string outputFile)
        {
            try
            {
                PersistenceManager pm = PersistenceManager.GetInstance();
                PHomeEncryption encryption = PHomeEncryption.getInstance(Settings.DATA01);
                DeviceModel deviceModel = asset.DeviceModel;

                // The group mapping is looked up by the asset id as text; a device outside any
                // group gets no group credentials.
                GroupAssetMapper groupMapper = pm.FindGroupAssetPropertyMapper(asset.AssetID.ToString());
                GroupCredentialMapper groupCredentials = (groupMapper == null || groupMapper.Group == null) ? null
                    : pm.GetGroupCredentailsByDeviceModel(groupMapper.Group.GroupId.ToString(), deviceModel.Name);

                // Goes from most to least specific: the asset's own credentials, then those its
                // group sets for this model, then the model's default. When none exists, user and
                // password are passed as empty quoted values.
                Credential credential = asset.Credentials ?? (groupCredentials == null ? null : groupCredentials.Credential) ?? deviceModel.Credentials;

                var arguments = new StringBuilder(mode);
                AppendArgument(arguments, "--type", deviceModel.DeviceType.Name);
                AppendArgument(arguments, "--address", asset.IPAddress);
                AppendArgument(arguments, "--user", credential == null ? string.Empty : credential.UserName);
                AppendArgument(arguments, "--password", credential == null ? string.Empty : encryption.GetDecryptedString(credential.Password));

                // Only some models need a third secret; for the others this block is skipped.
                string propertyName = GetPropertyName(deviceModel.Name);
                if (propertyName != null)
                {
                    // Same precedence as the credentials: asset, then group mapping, then model. A
                    // property found at one level with an empty value leaves the option out; it
                    // does not fall back to the next level.
                    DeviceProperties property = pm.GetAssetProperty(asset, propertyName)
                        ?? (groupCredentials == null ? null : groupCredentials.DeviceProperty)
                        ?? pm.GetDeviceModelProperty(deviceModel, propertyName);
                    if (property != null && !string.IsNullOrEmpty(property.Value))
                    {
                        AppendArgument(arguments, propertyName == COMMUNITY_STRING ? "--community" : "--enable",
                            property.IsEncrypted ? encryption.GetDecryptedString(property.Value) : property.Value);
                    }
                }
                // Only collect runs pass an output file; validate passes null.
                if (!string.IsNullOrEmpty(outputFile))
                {
                    AppendArgument(arguments, "--out", outputFile);
                }

                // The tool path comes from the DiagnosticTool appSetting, resolved through
                // Settings.GetFullPath. It runs with no shell and no window, and its output is not
                // redirected.
                var startInfo = new ProcessStartInfo(Settings.GetFullPath(ConfigurationManager.AppSettings["DiagnosticTool"]), arguments.ToString())
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                int exitCode;
                using (Process tool = Process.Start(startInfo))
                {
                    // Waits with no time limit, so the calling thread is held for the whole run.
                    tool.WaitForExit();
                    exitCode = tool.ExitCode;
                }
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Verbose, string.Format("The diagnostic tool ({0}) ended with {1} for {2}.", mode, exitCode, asset.ServiceTag));

                switch (exitCode)
                {
                    case 0:
                        return ProgressDetail.ValidCredentials;
                    case 1:
                        return ProgressDetail.InvalidCredentials;
                    case 2:
                        return ProgressDetail.DeviceNotReachable;
                    default:
                        return ProgressDetail.FailedToCollectTheLogs;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing tool or a device without a model, gives the
                // same status as an unknown exit code.
                Logger.GetInstance().LogEvent(GetType().Name, LogLevel.Error, string.Format("Could not run the diagnostic tool ({0}) for {1}: {2}", mode, asset.ServiceTag, ex.Message));
                return ProgressDetail.FailedToCollectTheLogs;
            }
        }

        /// <summary>
        /// The property that the model's devices need besides user and password, or null
        /// </summary>
        private static string GetPropertyName(string modelName)
        {
            // Compared by enum name, so model names must match CredentialType names exactly.
            if (modelName == CredentialType.EqualLogic.ToString() || modelName == CredentialType.Compellent.ToString())
            {
                return COMMUNITY_STRING;
            }
            if (modelName == CredentialType.TorritixNetworking.ToString())
            {
                return ENABLE_PASSWORD;
            }
            return null;
        }

        /// <summary>
        /// Appends an option and its value in double quotes. Mono splits the command line as a POSIX
        /// shell does, where a backslash escapes a backslash or a quote inside double quotes.
        /// </summary>
        private static void AppendArgument(StringBuilder arguments, string option, string value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again. For example, a"b\c becomes "a\"b\\c". In the other
            // order, a trailing quote would come out as \\", which ends the quoted value early.
            arguments.Append(' ').Append(option).Append(" \"")
                .Append((value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\""))
                .Append('"');
        }
        #endregion
    }
}
