using System.Text;
using System.IO;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System;

namespace RenteRen.Libs
{
    /// <summary>
    /// Helpers for the shared-parameter file used by Revit.
    /// </summary>
    public class SharedParameters
    {
        // Create the text file at the supplied path, and close it immediately.
        public static void CreateExternalSharedParamFile(string sharedParameterFile)
        {
            try
            {
                // Create a file to write to.
                using (FileStream fs = File.Create(sharedParameterFile)) { }
            }
            catch (Exception ex)
            {
                // Failures are logged and passed on, so callers know the file was not created.
                Util.Log(String.Format("An error occurred: {0}", ex.Message));
                throw;
            }
        }

        // Set the External Shared Parameter file we want to use.
        private static void SetExternalSharedParamFile(Application application, string sharedParameterFile)
        {
            // Changes the shared-parameter path for the whole application session, not only for
            // this add-in.
            application.SharedParametersFilename = sharedParameterFile;
        }

        // Get the shared parameters from a file that was set and open it.
        public static DefinitionFile GetExternalSharedParamFile(Application application)
        {
            DefinitionFile externalSharedParamFile;

            // Returns null when no file is set or it cannot be opened; both branches pass that on
            // as is.
            externalSharedParamFile = application.OpenSharedParameterFile();
            if (externalSharedParamFile == null)
            {
                return externalSharedParamFile;
            }
            else
            {
                return externalSharedParamFile;
            }
        }

        // Set the External Shared Parameter file to the supplied path and open it.
        private static DefinitionFile SetAndOpenExternalSharedParamFile(Application application, string sharedParameterFile)
        {
            // The path is set before opening, so the file opened is the one just supplied.
            SetExternalSharedParamFile(application, sharedParameterFile);
            return GetExternalSharedParamFile(application);
        }

        // Display ShowDefinitionFileInfo
        public static void ShowDefinitionFileInfo(DefinitionFile myDefinitionFile)
        {
            // Show a line for each parameter group and each parameter in the group
            StringBuilder outputStr = new StringBuilder(500);
            // Show the file name
            outputStr.AppendLine("File Name: " + myDefinitionFile.Filename);

            // Loop through the groups in the file
            foreach (DefinitionGroup myGroup in myDefinitionFile.Groups)
            {
                // Show the group name
                outputStr.AppendLine("Group Name: " + myGroup.Name);

                // Show the group's parameters
                foreach (Autodesk.Revit.DB.Definition myDef in myGroup.Definitions)
                {
                    // Show the definition name
                    outputStr.AppendLine("Definition Name: " + myDef.Name);
                }
            }
            // Show the info
            TaskDialog.Show("Revit", outputStr.ToString());
        }

        // Read an exist file and edit it's external parameters
        public void ReadEditExternalParam(DefinitionFile file)
        {
            // Each lookup may return null, so every step is checked before the parameter is moved.
            DefinitionGroups myGroups = file.Groups;

            DefinitionGroup myGroup1 = myGroups["MyGroup"];
            if (myGroup1 != null)
            {
                ExternalDefinition myParam = myGroup1.Definitions["MyParam"] as ExternalDefinition;
                if (myParam != null)
                {
                    DefinitionGroup myGroup2 = myGroups["AnotherGroup"];
                    if (myGroup2 != null)
                    {
                        // Move a parameter from the first group to the second.
                        myParam.OwnerGroup = myGroup2;
                    }
                }
            }
        }
    }
}
