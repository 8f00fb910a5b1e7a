/*
 * Tests the shared-parameter file helper. With no file set it returns null, a file it creates can
 * then be opened once the application points to it, and an edit moves a definition from one group
 * to another.
 */
using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using RenteRen.Libs;
using Xunit;

public class SharedParametersTests
{
    [Fact]
    public void CreatesOpensAndEditsTheSharedParameterFile()
    {
        var application = new Application();
        Assert.Null(SharedParameters.GetExternalSharedParamFile(application));

        // A GUID file name keeps each run from clashing with an existing file.
        string path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.txt");
        SharedParameters.CreateExternalSharedParamFile(path);
        Assert.True(File.Exists(path));
        application.SharedParametersFilename = path;
        var file = SharedParameters.GetExternalSharedParamFile(application);
        Assert.Equal(path, file.Filename);

        var myParam = file.Groups.Create("MyGroup").Definitions.Create("MyParam");
        var anotherGroup = file.Groups.Create("AnotherGroup");
        new SharedParameters().ReadEditExternalParam(file);
        // After the edit, MyParam belongs to AnotherGroup and can no longer be found in MyGroup.
        Assert.Same(anotherGroup, myParam.OwnerGroup);
        Assert.Null(file.Groups["MyGroup"].Definitions["MyParam"]);
        File.Delete(path);
    }
}
