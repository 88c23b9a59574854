/*
 * Represents one installed add-on application, built from its Web.config: the ApplicationDetails
 * element gives the name, vendor and version, CmsComponents gives page components with their
 * properties, and WorkflowActions gives workflow actions. Load builds the www path from the API
 * install path and calls the constructor. Through construct, the constructor loads components,
 * then workflow actions, then verifies the license. DbUpdate saves the application and stores the
 * database login that SqlDatabaseConnectionString needs. ManageWorkflowActions compares the
 * Web.config actions with those stored for the folder, then sends new, matching and removed
 * actions to three separate stored procedures.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using MelteTro.API.Exceptions;
using MelteTro.Core;

namespace MelteTro.API.iDAPIInternal
{
    /// <summary>
    /// Marked serializable, so every field the instance holds, including the license object and the
    /// lists, must itself be serializable for runtime serialization to succeed.
    /// </summary>
    [Serializable]
    public class InternalApplication
    {
        /// <summary>
        /// Application folder name under the Apps directory. Load turns forward slashes into
        /// backslashes before it arrives here. The folder is the database key, feeds both virtual
        /// paths and prefixes every workflow action unique key.
        /// </summary>
        protected string _Folder;
        protected string _Name;
        protected string _Vendor;
        protected string _Version;

        /// <summary>
        /// Physical path of the application's www folder, where Web.config lives. Every instance
        /// read of Web.config goes through WebConfigPath, which is built from this field, so it
        /// must be set before LoadComponents or LoadWorkFlowActionsFromWebConfig runs.
        /// </summary>
        protected string _ApplicationPhysicalPath;
        protected string _VirtualPath;
        /// <summary>
        /// Created in construct with this instance, after the paths and lists are filled;
        /// LicenseExplanation reads its dates and user counts.
        /// </summary>
        protected ApplicationLicense _License;

        /// <summary>
        /// Login returned by DbUpdate; both fields stay null until DbUpdate has read a row, which
        /// keeps SqlDatabaseConnectionString null.
        /// </summary>
        private string _DbUsername;
        private string _DbPassword;

        /// <summary>
        /// Workflow actions read from Web.config, with duplicates dropped by WorkFlowAction
        /// equality; it stays null until the first load.
        /// </summary>
        private List<WorkFlowAction> _workFlowActions;

        /// <summary>
        /// Reused across reloads: LoadComponents clears it instead of replacing it, so callers
        /// holding the reference from Components see the new contents.
        /// </summary>
        protected List<CmsComponentSetting> _Components;

        /// <summary>
        /// Set once from License.Verify in construct and never refreshed; instances built by the
        /// folder-only constructor keep the enum's default value.
        /// </summary>
        protected LicenseVerificationResult _LicenseStatus;

        public string SqlDatabaseConnectionString
        {
            // Takes the shared connection string and swaps in this application's own login,
            // keeping every other setting. For example, a shared string with server S and catalog
            // C still points at S and C, but with the stored user and password. Returns null until
            // DbUpdate has supplied both values, so callers must handle null.
            get
            {
                if (string.IsNullOrEmpty(_DbUsername) || string.IsNullOrEmpty(_DbPassword))
                {
                    return null;
                }
                // The builder parses the shared string, so only UserID and Password change and the
                // server, catalog and options carry over unchanged.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(Database.DatabaseConnectionString);
                builder.UserID = _DbUsername;
                builder.Password = _DbPassword;

                return builder.ToString();
            }
        }

        public string LicenseExplanation
        {
            // Maps the stored status to display text. The Expried and TooManyUsers messages read
            // details from _License, which construct always sets together with the status.
            get
            {
                switch (_LicenseStatus)
                {
                    case LicenseVerificationResult.Expried:
                        // ToLongDateString formats the date with the current thread culture, so
                        // the wording changes with the server's regional settings.
                        return "The license expired on " + _License.Expires.ToLongDateString();
                    case LicenseVerificationResult.InvalidBaseAssemblies:
                        return "The iD assemblies associated with this App appear to have been tampered with";
                    case LicenseVerificationResult.InvalidLicense:
                        return "The license does not appear to match the signature";
                    case LicenseVerificationResult.NoLicense:
                        return "No license file found";
                    case LicenseVerificationResult.NothingToLicense:
                        return "The licence is valid";
                    case LicenseVerificationResult.Valid:
                        return "The license is valid";
                    case LicenseVerificationResult.TooManyUsers:
                        // For example, 50 licensed users and 60 actual users gives "The license
                        // allows for 50, whereas this installation has 60".
                        return "The license allows for " + _License.LicensedUsers.ToString() + ", whereas this installation has " + _License.ActualUsers.ToString();
                    case LicenseVerificationResult.WrongMachine:
                        return "The license is for another machine and may not be used on this one";
                    default:
                        return "Didn't think of this condition!";
                }
            }
        }

        public LicenseVerificationResult LicenseStatus
        {
            get
            {
                return _LicenseStatus;
            }
        }

        public ApplicationLicense License
        {
            get
            {
                return _License;
            }
        }

        public bool HasInvalidLicense
        {
            // Only NothingToLicense and Valid count as acceptable; any other value, including the
            // default for an unverified instance, reports true.
            get
            {
                if (_LicenseStatus == LicenseVerificationResult.NothingToLicense || _LicenseStatus == LicenseVerificationResult.Valid)
                {
                    return false;
                }
                return true;
            }
        }

        public string Name
        {
            get
            {
                return _Name;
            }
        }

        public string Vendor
        {
            get
            {
                return _Vendor;
            }
        }

        public string Version
        {
            get
            {
                return _Version;
            }
        }

        /// <summary>
        /// Api install path on the disk 
        /// </summary>
        public static string PhysicalApiInstallPath
        {
            // Finds the Apps folder from the running domain's base directory. When the code runs
            // from an admin\apps\API subfolder, that suffix is removed first; then \API\Apps is
            // appended to the parent of what remains. For example, C:\Site\www\admin\apps\API\
            // becomes C:\Site\www, whose parent gives C:\Site\API\Apps. A plain base directory
            // such as C:\Site\www\ gives the same result, because the trailing separator is
            // ignored when the parent is taken.
            get
            {
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                
                DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication PhysicalApiInstallPath folder =" + baseDirectory ?? " Null");
                if (baseDirectory.EndsWith("\\admin\\apps\\API\\", StringComparison.CurrentCultureIgnoreCase))
                {
                    // The doubled backslashes match literal path separators. IgnoreCase mirrors
                    // the case-insensitive EndsWith check, so any casing of the suffix is removed.
                    baseDirectory = Regex.Replace(baseDirectory, "\\\\admin\\\\apps\\\\API\\\\", "", RegexOptions.IgnoreCase);
                }
                DirectoryInfo dir = new DirectoryInfo(baseDirectory);
                DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalApplication PhysicalApiInstallPath.");
                return dir.Parent.FullName + @"\API\Apps";
            }
        }

        /// <summary>
        /// Folder name of application
        /// </summary>
        public string FolderName
        {
            get
            {
                return _Folder;
            }
        }

        public string ApplicationPhysicalPath
        {
            get
            {
                return _ApplicationPhysicalPath;
            }
        }

        public string WebConfigPath
        {
            get
            {
                // Same file that Load opens, spelt the same, as file names are case-sensitive on
                // Linux.
                return _ApplicationPhysicalPath + @"\web.config";
            }
        }

        /// <summary>
        /// Path of the applications install directory on disk - where this application resides  
        /// </summary>
        public string ApplicationPhysicalInstallPath
        {
            get
            {
                DirectoryInfo info = new DirectoryInfo(_ApplicationPhysicalPath);
                return info.Parent.FullName;
            }
        }


        /// <summary>
        /// The Adminapps relative virtual path  
        /// i.e. /app/{folder name}/
        /// </summary>
        public string VirtualApplicationPath
        {
            get
            {
                // Built only from the folder name, so for a folder Hr it is /app/Hr/ whatever the
                // physical location is.
                return "/app/" + FolderName + "/";
            }
        }

        /// <summary>
        /// The Apps relative virtual path  
        /// i.e. /api/{folder name}/   
        /// </summary>
        public string VirtualLayoutPath
        {
            get
            {
                return "/api/" + FolderName + "/";
            }
        }

        public string ApplicationUrl(string host)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication ApplicationUrl host =" + host ?? " Null");
            return "http://" + host + "/app/" + FolderName + "/";
        }

        public List<CmsComponentSetting> Components
        {
            get
            {
                return _Components;
            }
        }

        public List<WorkFlowAction> WorkFlowActions
        {
            get
            {
                return _workFlowActions;
            }
        }

        /// <summary>
        /// Check if a subsite Lineage already exists
        /// </summary>
        /// <param name="lineage">The subsite lineage</param>
        /// <returns>True if the Lineage Exists, otherwise False</returns>
        public static bool CheckIfSubsiteLineageExists(string lineage)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication CheckIfSubsiteLineageExists lineage =" + lineage ?? " Null");
            // Opens a fresh connection on the shared string. The first column of the first row is
            // converted to bool: no rows gives a null scalar and so false, any non-zero number
            // gives true, and a database NULL value makes Convert throw.
            using (SqlConnection conn = new SqlConnection(Database.DatabaseConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("[dbo].[spDB_AD_SubsiteSelectByLineage]", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Lineage", lineage);
                    return Convert.ToBoolean(cmd.ExecuteScalar());
                }
            }
        }

        public static bool ValidAppName(string appName)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication CheckIfSubsiteLineageExists lineage =" + appName ?? " Null");
            // Same pattern as the lineage check: the procedure's scalar result decides validity,
            // with no rows read as false.
            using (SqlConnection conn = new SqlConnection(Database.DatabaseConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("[API].[iD_API_ValidateApplicationName]", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AppName", appName);
                    return Convert.ToBoolean(cmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Load the CMS Components from Web.Config CMSComponents section  
        /// </summary>
        public void LoadComponents()
        {
            // Clears rather than replaces the list, so existing references stay valid. A missing
            // Web.config or CmsComponents element leaves the list empty without an error.
            if (_Components == null)
            {
                _Components = new List<CmsComponentSetting>();
            }
            else
            {
                _Components.Clear();
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication LoadComponents");
            XmlDocument doc = WebConfigDocument();
            if (doc != null)
            {
                // The XPath finds the first CmsComponents element anywhere in the document;
                // element names are matched case-sensitively.
                XmlNode root = doc.SelectSingleNode("//CmsComponents");
                if (root != null)
                {
                    // OfType skips comments and whitespace nodes, so only element children are
                    // read as components.
                    foreach (XmlElement component in root.ChildNodes.OfType<XmlElement>())
                    {
                        // Each component is read separately. A missing attribute throws
                        // InvalidDataException from AttributeValue, which is logged and skips only
                        // that component; any other failure is logged the same way, and the loop
                        // goes on with the next element.
                        try
                        {
                            string uniqueKey = AttributeValue(component, "uniqueKey", WebConfigPath);
                            string title = AttributeValue(component, "title", WebConfigPath);
                            string description = AttributeValue(component, "description", WebConfigPath);
                            string virtualPath = AttributeValue(component, "virtualPath", WebConfigPath);
                            string iconPath = AttributeValue(component, "iconPath", WebConfigPath);

                            // Properties are read before the setting is built, so a component is
                            // added only once its property dictionary is complete.
                            Dictionary<string, CmsComponentProperty> componentProperties = LoadComponentProperties(component);
                            _Components.Add(new CmsComponentSetting(uniqueKey, title, description, virtualPath, iconPath, componentProperties));
                        }
                        catch (System.IO.InvalidDataException invalidData)
                        {
                            DBSystemLog.WriteToLogFile(true, "APILog.log", invalidData.ToString());
                            PageError.LogError(invalidData);
                        }
                        catch (Exception exception)
                        {
                            DBSystemLog.WriteToLogFile("APILog.log", "Unable to read 'CmsComponent' Section from web.config: '" + WebConfigPath + "'. Component was not well formed (Data: '" + component.ToString() + "', Exception: '" + exception.Message + "')");
                            PageError.LogError(exception);
                        }
                    }
                }
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalApplication LoadComponents");
        }

        /// <summary>
        /// Load WorkFlow Actions from web.config
        /// </summary>
        private void LoadWorkFlowActionsFromWebConfig()
        {
            // Follows the same clear-then-fill pattern as LoadComponents; when Web.config or the
            // WorkflowActions element is missing, the list ends up empty.
            if (_workFlowActions == null)
            {
                _workFlowActions = new List<WorkFlowAction>();
            }
            else
            {
                _workFlowActions.Clear();
            }

            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication LoadWorkFlowActions");

            var doc = WebConfigDocument();

            if (doc != null)
            {
                var root = doc.SelectSingleNode("//WorkflowActions");
                if (root != null)
                {

                    foreach (var node in root.ChildNodes.OfType<XmlElement>())
                    {
                        try
                        {
                            var name = AttributeValue(node, "Name", WebConfigPath);
                            var description = AttributeValue(node, "Description", WebConfigPath);
                            var className = AttributeValue(node, "ClassName", WebConfigPath);
                            var assemblyName = AttributeValue(node, "Assembly", WebConfigPath);
                            // create a unique key by combining the application folder name and information about the class.  Doesn't have to be super unique since we just need to match the workflowaction 
                            // thats in the database with the one that's in the webconfig.
                            var uniqueKey = _Folder + className + assemblyName;

                            DBSystemLog.WriteToLogFile(true, "APILog.log", "WorkFlowAction: UniqueKey = " + uniqueKey + ", Name = " + name + ", Description = " + description + ", ClassName = " + className + ", Assembly = " + assemblyName);

                            // Whitespace-only values count as empty. Description may be blank, but
                            // an action without a name, class or assembly is dropped silently,
                            // with no log entry beyond the one above.
                            var missingFields =
                                name.Trim().Equals(string.Empty) ||
                                className.Trim().Equals(string.Empty) ||
                                assemblyName.Trim().Equals(string.Empty);

                            if (!missingFields)
                            {
                                var workFlowAction = new WorkFlowAction()
                                                     {
                                                         UniqueKey = uniqueKey,
                                                         Name = name,
                                                         Description = description,
                                                         ClassName = className,
                                                         AssemblyName = assemblyName
                                                     };

                                // Contains uses WorkFlowAction's own equality, so a repeated entry
                                // is kept only once, and the first occurrence wins.
                                if (!_workFlowActions.Contains(workFlowAction))
                                {
                                    _workFlowActions.Add(workFlowAction);
                                }
                            }
                        }
                        catch (System.IO.InvalidDataException invalidData)
                        {
                            DBSystemLog.WriteToLogFile(true, "APILog.log", invalidData.ToString());
                            PageError.LogError(invalidData);
                        }
                        catch (Exception exception)
                        {
                            DBSystemLog.WriteToLogFile("APILog.log", "Unable to read 'WorkflowActions' section from web.config: '" + WebConfigPath + "'. The WorkflowAction was not well formed (Data: '" + node.ToString() + "', Exception: '" + exception.Message + "')");
                            PageError.LogError(exception);
                        }
                    }
                }
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalApplication LoadWorkFlowActions");
        }

        /// <summary>
        /// Register or update the functionality provided by this installation application in the iD
        /// Workflow Engine Subsystem.  This is specificed in the WorkflowActions section inside the 
        /// applications web.config file.
        /// </summary>
        public void ManageWorkflowActions()
        {
            // Keeps the database in line with Web.config: it reloads the actions, reads what is
            // registered for this folder, then registers, updates and unregisters the differences.
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication ManageWorkflowActions");
            if (_workFlowActions != null || _workFlowActions.Count == 0)
            {
                LoadWorkFlowActionsFromWebConfig();
            }

            // Except and Intersect compare by WorkFlowAction's Equals and GetHashCode and run
            // lazily. Each set is computed only when its method enumerates it, and the registered
            // list is already fully read, so the earlier database calls cannot change it.
            var currentlyRegisteredActions = CurrentlyRegisteredWorkflowActions();
            var workFlowActionsToRegister = _workFlowActions.Except(currentlyRegisteredActions);
            // Intersect yields elements from the Web.config list, so updates carry the configured
            // name, description and class, not the stored ones.
            var workFlowActionsToUpdate = _workFlowActions.Intersect(currentlyRegisteredActions);
            var workflowActionsToUnregister = currentlyRegisteredActions.Except(_workFlowActions);


            // Each of the three procedures is called even when its set is empty, so each receives
            // an empty string in that case.
            RegisterWorkFlowActions(workFlowActionsToRegister);

            UpdateRegisteredWorkFlowActions(workFlowActionsToUpdate);

            UnregisterWorkFlowActions(workflowActionsToUnregister);

            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalApplication ManageWorkflowActions");
        }

        /// <summary>
        /// Retrieves a list of currently registered WorkFlowActions for this application
        /// from the database.
        /// </summary>
        /// <returns>A list of WorkFlowAction objects for the application</returns>
        private List<WorkFlowAction> CurrentlyRegisteredWorkflowActions()
        {
            // Reads one WorkFlowAction per row for this folder. The direct string casts throw
            // InvalidCastException if any column, Description included, holds a database NULL.
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication CurrentlyRegisteredWorkflowActions");
            List<WorkFlowAction> currentlyRegisteredActions = new List<WorkFlowAction>();

            using (Database db = new Database())
            {
                db.DateTimeConversion = Database.DateTimeConversionOption.UserTime;
                SqlDataReader dr = null;

                db.AddParameter("@applicationFolder", FolderName);

                dr = db.Execute("[API].[iD_API_GenericComponent_CurrentlyRegisteredWorkFlowAction]", dr);
                // The using block disposes the reader once all rows are read, before the Database
                // instance itself is disposed.
                using (dr)
                {
                    while (dr.Read())
                    {
                        var workFlowAction = new WorkFlowAction()
                                             {
                                                 UniqueKey = (string)dr["UniqueKey"],
                                                 Name = (string)dr["Name"],
                                                 Description = (string)dr["Description"],
                                                 ClassName = (string)dr["ClassName"],
                                                 AssemblyName = (string)dr["AssemblyName"]
                                             };
                        currentlyRegisteredActions.Add(workFlowAction);
                    }
                }
                
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalApplication CurrentlyRegisteredWorkflowActions");
            return currentlyRegisteredActions;
        }

        /// <summary>
        /// Registers the workflowActionsToRegister with iD.
        /// </summary>
        /// <param name="workflowActionsToRegister">List of WorkflowActions to register</param>
        private void RegisterWorkFlowActions(IEnumerable<WorkFlowAction> workflowActionsToRegister)
        {
            // Serializes each action and concatenates the XML fragments without a surrounding root
            // element; the procedure receives the folder together with that combined text.
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalApplication RegisterWorkFlowActions");
            //Serialize the workflow actions
            using (Database db = new Database())
            {
                db.DateTimeConversion = Database.DateTimeConversionOption.UserTime;
                StringBuilder sb = new StringBuilder();

                foreach (var workFlowAction in workflowActionsToRegister)
                {
                    sb.Append(UtilityFunctions.XMLSerializeData(workFlowAction));
                }

                db.AddParameter("@applicationFolder", FolderName);
                db.AddParameter("@workflowActionsToRegister", sb.ToString());

                db.Execute("[API].[iD_API_GenericComponent_RegisterWorkFlowActions]");
            }
        }

        /// <summary>
        /// Update the workflowActionsToUpdate with iD.
        /// </summary>
        /// <param name="workflowActionsToUpdate">List of WorkflowActions to update</param>
        private void UpdateRegisteredWorkFlowActions(IEnumerable<WorkFlowAction> workflowActionsToUpdate)
        {
            // Sends the serialized matching actions with no folder parameter, so the procedure
            // must locate each action from the data inside the XML.
            using (Database db = new Database())
            {
                db.DateTimeConversion = Database.DateTimeConversionOption.UserTime;

                StringBuilder sb = new StringBuilder();

                foreach (var workFlowAction in workflowActionsToUpdate)
                {
                    sb.Append(UtilityFunctions.XMLSerializeData(workFlowAction));
                }

                db.AddParameter("@workflowActionsToUpdate", sb.ToString());

                db.Execute("[API].[iD_API_GenericComponent_UpdateWorkFlowActions]");
            }
        }

        /// <summary>
        /// Unregisterst the workflowActionsToUnregister with iD.
        /// </summary>
        /// <param name="workflowsToUnregister">List of WorkflowActions to unregister</param>
        private void UnregisterWorkFlowActions(IEnumerable<WorkFlowAction> workflowsToUnregister)
        {
            // Joins the unique keys with commas, for example HrA and HrB become "HrA,HrB". An
            // empty set gives an empty string.
            var workflowActionsString = string.Join(",", workflowsToUnregister.Select(workFlowAction => workFlowAction.UniqueKey).ToArray());

            using (Database db = new Database())
            {
                db.DateTimeConversion = Database.DateTimeConversionOption.UserTime;
                db.AddParameter("@workflowActionsToUnregister", workflowActionsString);

                db.Execute("[API].[iD_API_GenericComponent_UnregisterWorkFlowActions]");
            }
        }

        /// <summary>
        /// Load the Component Properties from Web.Config CMSComponents/component/properties section  
        /// </summary>
        private Dictionary<string, CmsComponentProperty> LoadComponentProperties(XmlNode component)
        {
            // Builds a dictionary of properties keyed by uniqueKey. As in LoadComponents, OfType
            // skips comments and text children, so only element children are read as properties.
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication LoadComponentProperties component = " + component.Name ?? " Null");
            Dictionary<string, CmsComponentProperty> componentProperties = new Dictionary<string, CmsComponentProperty>();

            foreach (XmlElement property in component.ChildNodes.OfType<XmlElement>())
            {
                try
                {
                    string title = AttributeValue(property, "title", WebConfigPath);
                    string description = AttributeValue(property, "description", WebConfigPath);
                    string uniqueKey = AttributeValue(property, "uniqueKey", WebConfigPath);
                    string defaultValue = AttributeValue(property, "defaultValue", WebConfigPath);
                    string controlType = AttributeValue(property, "controlType", WebConfigPath);
                    // Convert.ToBoolean accepts only "True" or "False" in any case. An empty or
                    // other value throws FormatException, which the general catch logs, and that
                    // property is dropped.
                    bool locked = Convert.ToBoolean(AttributeValue(property, "defaultLockedValue", WebConfigPath));
                    string additionalSettings = AttributeValue(property, "AdditionalSettings", WebConfigPath);

                    // Dictionary.Add throws on a repeated uniqueKey, so the first property with a
                    // key is kept and a later duplicate is logged and skipped.
                    componentProperties.Add(uniqueKey, new CmsComponentProperty(title, description, uniqueKey, defaultValue, controlType, locked, additionalSettings));
                }
                catch (System.IO.InvalidDataException invalidData)
                {
                    DBSystemLog.WriteToLogFile(true, "APILog.log", invalidData.ToString());
                    PageError.LogError(invalidData);
                }
                catch (Exception exception)
                {
                    DBSystemLog.WriteToLogFile(true, "APILog.log", "Unable to read 'property' Section from web.config: '" + WebConfigPath + "'. property was not well formed (Data: '" + property.ToString() + "', Exception: '" + exception.Message + "')");
                    PageError.LogError(exception);
                }
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalApplication LoadComponentProperties");
            return componentProperties;
        }

        /// <summary>
        /// Read the Web.Config file
        /// </summary>
        /// <returns>A XmlDocument representing the Web.Config</returns>
        public XmlDocument WebConfigDocument()
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication WebConfigDocument");
            return WebConfigDocument(WebConfigPath);
        }

        /// <summary>
        /// Take the path to a Web.Config file and load it as a XmlDocument
        /// </summary>
        /// <returns>XmlDocument representing the Web.Config</returns>
        private static XmlDocument WebConfigDocument(string webConfigPath)
        {
            // Returns null when the file does not exist, which callers treat as having no
            // configuration. Setting XmlResolver to null stops external DTDs and entities from
            // being fetched during the load. FileShare.ReadWrite lets the file open while another
            // process holds it for writing.
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication WebConfigDocument webConfigPath= " + webConfigPath);
            XmlDocument doc = null;
            if (File.Exists(webConfigPath))
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                try
                {
                    using (FileStream stream = new FileStream(webConfigPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        doc.Load(stream);
                        stream.Close();
                    }
                }
                catch (IOException e)
                {
                    // After an IOException it waits three seconds and retries once. A second
                    // failure propagates, and XmlException from malformed XML is never caught
                    // here.
                    DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalApplication WebConfigDocument Exception thrown ");
                    PageError.LogError(e);
                    //We may get an exception here if another thread is writing to the file at the same time.
                    //In this case wait for a bit and try to read the file once more.
                    System.Threading.Thread.Sleep(3000);
                    using (FileStream stream = new FileStream(webConfigPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        doc.Load(stream);
                        stream.Close();
                    }
                }
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalApplication WebConfigDocument ");
            return doc;
        }

        /// <summary>
        /// Retrieve an xml attribute from a node, throwing an exception if it doesn't
        /// exist.
        /// </summary>
        /// <param name="node">Node that the attribute is expected on</param>
        /// <param name="attribute">Attribute name</param>
        /// <param name="fileName">File name that was search (this is meta data for the exception)</param>
        /// <returns>The xml attribute</returns>
        private static string AttributeValue(XmlNode node, string attribute, string fileName)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication AttributeValue node= " + (node.Name ?? "Null") + " attribute= " + (attribute ?? "Null ") + " fileName = " + (fileName ?? "Null"));
            // The attribute lookup is by exact, case-sensitive name. A missing attribute throws
            // InvalidDataException, which every caller catches, while a present but empty
            // attribute returns an empty string.
            XmlAttribute attr = node.Attributes[attribute];
            if (attr == null)
            {
                throw new System.IO.InvalidDataException("Unable to process node " + node.Name + " in web.config.  The attribute '" + attribute + "' was not found on " + node.Name + " .  File: " + fileName);
            }
            if (!string.IsNullOrEmpty(attr.InnerText))
            {
                DBSystemLog.WriteToLogFile(true, "APILog.log", "InternalApplication AttributeValue= " + attr.InnerText);
            }
            return attr.InnerText;
        }

        /// <summary>
        /// Update (or create) the application in the iD database
        /// </summary>
        public void DbUpdate()
        {
            // Saves the application under the folder and this machine's name, then takes the login
            // from the first row returned. The as cast turns a database NULL into null, leaving
            // SqlDatabaseConnectionString null. If no row comes back, the previously stored login
            // is kept.
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication DbUpdate");
            using (SqlConnection conn = new SqlConnection(Database.DatabaseConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("[API].[iD_API_Application_Save]", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Folder", _Folder);
                    cmd.Parameters.AddWithValue("@ServerName", Environment.MachineName);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            _DbPassword = reader["Password"] as string;
                            _DbUsername = reader["Username"] as string;
                        }
                    }
                }
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalApplication DbUpdate");
        }

        /// <summary>
        /// Remove the application from the iD database
        /// </summary>
        public void DbDelete()
        {
            // Removes the application using the same folder and machine-name pair that DbUpdate
            // saves under; the login held in memory is left unchanged.
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication DbDelete");
            using (SqlConnection conn = new SqlConnection(Database.DatabaseConnectionString))
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand("[API].[iD_API_Application_Delete]", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Folder", _Folder);
                    cmd.Parameters.AddWithValue("@ServerName", Environment.MachineName);
                    cmd.ExecuteNonQuery();
                }
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalApplication DbDelete");
        }







        /// <summary>
        /// Take a folder name for an application and read it's web.config 
        /// file to load components and workflow actions
        /// </summary>
        /// <param name="folderName">Folder name of application</param>
        /// <param name="updateDB">True to save the application in the database</param>
        /// <returns>An InternalApplication instance representing the application</returns>
        public static InternalApplication Load(string folderName, bool updateDB)
        {
            // Slashes are normalized first, so "Hr/Sub" gives the folder Hr\Sub and the path
            // Apps\Hr\Sub\www under PhysicalApiInstallPath.
            folderName = folderName.Replace("/", @"\");
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication Load folderName = " + folderName ?? "Null");
            string physicalWwwPath = PhysicalApiInstallPath + @"\" + folderName + @"\www";

            return Load(folderName, physicalWwwPath, updateDB);
        }

        /// <summary>
        /// Take a folder name for an application and read it's web.config 
        /// file to load components and workflow actions
        /// </summary>
        /// <param name="folderName">Folder name of application</param>
        /// <param name="updateDB">True to save the application in the database</param>
        /// <returns>An InternalApplication instance representing the application</returns>
        public static InternalApplication Load(string folderName, string physicalWwwPath, bool updateDB)
        {
            // Returns null, after logging, when web.config or the ApplicationDetails element is
            // missing. A missing name, vendor or version is logged and rethrown, and any exception
            // from DbUpdate also reaches the caller.
            InternalApplication retVal = null;
            folderName = folderName.Replace("/", @"\");
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication Load folderName= " + folderName ?? "Null" + "physicalWwwPath= " + physicalWwwPath ?? "Null");

            string webConfigPath = physicalWwwPath + @"\web.config";
            System.Xml.XmlDocument doc = WebConfigDocument(webConfigPath);
            if (doc != null)
            {
                System.Xml.XmlNode node = doc.SelectSingleNode("//ApplicationDetails");
                if (node != null)
                {
                    try
                    {
                        string name = AttributeValue(node, "name", webConfigPath);
                        string vendor = AttributeValue(node, "vendor", webConfigPath);
                        string version = AttributeValue(node, "version", webConfigPath);
                        retVal = new InternalApplication(name, vendor, version, folderName, physicalWwwPath);

                        // DbUpdate runs only after the constructor has finished, so components,
                        // workflow actions and the license status are already set before the login
                        // is read.
                        if (updateDB)
                        {
                            retVal.DbUpdate();
                        }
                    }
                    catch (System.IO.InvalidDataException invalidData)
                    {
                        DBSystemLog.WriteToLogFile(true, "APILog.log", invalidData.ToString());
                        PageError.LogError(invalidData);
                        throw;
                    }
                }
                else
                {
                    DBSystemLog.WriteToLogFile(true, "APILog.log", "The external application with the path \"" + physicalWwwPath + "\" does not contain a \"ApplicationDetails\" configuration section, which is required.");
                }
            }
            else
            {
                DBSystemLog.WriteToLogFile(true, "APILog.log", "The external application with the path \"" + physicalWwwPath + "\" does not contain a web.config file at \"" + physicalWwwPath + "\\web.config\".");
            }
            return retVal;
        }

        /// <summary>
        /// Fully initializes the instance, including the license check, by delegating to construct.
        /// </summary>
        public InternalApplication(string name, string vendor, string version, string folder, string physicalPath)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication Constructor name= " + name ?? "Null" + "vendor= " + vendor ?? "Null" + "version= " + version ?? "Null" + "folder= " + folder ?? "Null" + "physicalPath= " + physicalPath ?? "Null");
            construct(name, vendor, version, folder, physicalPath);
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalApplication Constructor");
        }

        /// <summary>
        /// Based off of the folder name, try to manufacture an InternalApplication object which represents the ExternalApplication
        /// </summary>
        /// <param name="folderName">The application's folder name</param>
        public InternalApplication(string folderName, bool loadComponents)
        {
            // Sets only the folder and the physical path: name, vendor, version and license stay
            // unset. The components are loaded only when loadComponents is true, while the
            // workflow actions are loaded either way.
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication Constructor folderName= " + folderName ?? "Null" + "loadComponents= " + loadComponents);
            _Folder = folderName;
            _ApplicationPhysicalPath = PhysicalApiInstallPath + @"\" + folderName + @"\www";
            if (loadComponents)
            {
                LoadComponents();
            }

            LoadWorkFlowActionsFromWebConfig();
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalApplication Constructor");
        }


        /// <summary>
        /// Order matters: the fields and paths must be set before the Web.config reads, and the
        /// license object is given this instance only after both lists are loaded. Verify is called
        /// once, and its result is stored.
        /// </summary>
        private void construct(string name, string vendor, string version, string folder, string physicalPath)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalApplication construct name= " + name ?? "Null" + "vendor= " + vendor ?? "Null" + "version= " + version ?? "Null" + "folder= " + folder ?? "Null" + "physicalPath= " + physicalPath ?? "Null");
            _Name = name;
            _Vendor = vendor;
            _Version = version;

            _Folder = folder;

            _ApplicationPhysicalPath = physicalPath;

            LoadComponents();

            LoadWorkFlowActionsFromWebConfig();
            _License = new ApplicationLicense(this);
            _LicenseStatus = _License.Verify();
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalApplication Constructor");
        }
    }

    /// <summary>
    /// Holds one page component read either from Web.config, with its properties, or from a
    /// database row, without them; only ComponentProperties can be replaced after construction.
    /// </summary>
    public class CmsComponentSetting
    {
        private string _uniqueKey;
        private string _title;
        private string _description;
        private string _virtualPath;
        private string _iconPath;

        /// <summary>
        /// Public and settable. It is null for instances built from a database row, so callers must
        /// check it before use.
        /// </summary>
        public Dictionary<string, CmsComponentProperty> ComponentProperties;

        public string Title
        {
            get
            {
                return _title;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
        }

        public string UniqueKey
        {
            get
            {
                return _uniqueKey;
            }
        }

        public string VirtualPath
        {
            get
            {
                return _virtualPath;
            }
        }

        public string IconPath
        {
            get
            {
                return _iconPath;
            }
        }

        /// <summary>
        /// Create a new instance of the CmsComponentSetting class by reading from the iD database
        /// </summary>
        /// <param name="reader">SqlDataReader positioned ready for reading</param>
        public CmsComponentSetting(SqlDataReader reader)
        {
            // Reads the reader's current row. The EndpointPage column becomes the virtual path and
            // ThumbNail becomes the icon path, and each string cast throws if the column holds a
            // database NULL.
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started structure CmsComponentSetting Constructor readerstitle= " + reader["Title"] ?? "Null");
            if (reader == null)
            {
                throw new APIArgumentNullException("reader");
            }

            _uniqueKey = (String)reader["UniqueKey"];
            _title = (String)reader["Title"];
            _description = (String)reader["Description"];
            _virtualPath = (String)reader["EndpointPage"];
            _iconPath = (String)reader["ThumbNail"];

            ComponentProperties = null; // This overload does not fill the component properties.
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished structure CmsComponentSetting Constructor");
        }

        /// <summary>
        /// Stores the given dictionary reference as is, so later changes made through the caller's
        /// reference show up here.
        /// </summary>
        public CmsComponentSetting(string uniqueKey, string title, string description, string virtualPath, string iconPath, Dictionary<string, CmsComponentProperty> componentProperties)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started structure CmsComponentSetting Constructor uniqueKey= " + uniqueKey ?? "Null" + " title= " + title ?? " Null" + " virtualPath= " + virtualPath ?? " Null" + " iconPath= " + iconPath ?? " Null");
            _uniqueKey = uniqueKey;
            _title = title;
            _description = description;
            _virtualPath = virtualPath;
            _iconPath = iconPath;
            ComponentProperties = componentProperties;
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished structure CmsComponentSetting Constructor");
        }
    }

}
