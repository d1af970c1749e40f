/*
 * xUnit tests that drive the control panel the way a user would, through its menu item, with
 * console input answering dialogs and console output captured for checks. The constructor clears
 * shared stub state: it removes every live object, deletes the last bundle, and points WorldApi at
 * a fresh folder. Dispose closes the panel, so the next test's GetWindow creates a new window and
 * runs CreateGUI again.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using VRC.Core;
using VRC.SDKBase;
using VRC.SDKBase.Editor;
using VRC.SDKBase.Editor.Api;
using Xunit;

public class WorldBuilderTests : IDisposable
{
    readonly StringWriter output = new();
    VRCSdkControlPanel panel;
    IVRCSdkWorldBuilderApi Api => (IVRCSdkWorldBuilderApi)panel.builder;
    VisualElement Root => panel.rootVisualElement;

    public WorldBuilderTests()
    {
        foreach (var o in Resources.FindObjectsOfTypeAll<UnityEngine.Object>()) UnityEngine.Object.DestroyImmediate(o);
        VRC_SdkBuilder.CleanUpBuild();
        WorldApi.Folder = Directory.CreateTempSubdirectory().FullName;
        Console.SetOut(output);
    }

    public void Dispose() => panel.Close();

    /// <summary>
    /// Each line of answers is read by one dialog, in order. A null worldId leaves no blueprint id,
    /// so TryGetSelectedWorld gives null.
    /// </summary>
    void Open(string defines = "VRC_SDK_VRCSDK3", string answers = "", string worldId = null)
    {
        var world = new GameObject("World");
        world.AddComponent<VRC_SceneDescriptor>();
        world.AddComponent<PipelineManager>().blueprintId = worldId;
        PlayerSettings.SetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone, defines);
        Console.SetIn(new StringReader(answers));
        EditorApplication.ExecuteMenuItem("WeldaRia SDK/Show Control Panel");
        // The menu item has already created and initialized the window, and GetWindow returns that
        // same instance.
        panel = (VRCSdkControlPanel)EditorWindow.GetWindow(typeof(VRCSdkControlPanel));
    }

    [Fact]
    public void OpenShowsTheBuilderReadiesTheSceneAndSelectsItsSettings()
    {
        Open();
        Assert.True(panel.showWorldBuilderPanel);
        Assert.Contains(Resources.FindObjectsOfTypeAll<GameObject>(), o => o.name == "VRCPlayer");
        Assert.Equal(Application.unityVersion, Resources.FindObjectsOfTypeAll<PipelineManager>()[0].pipelineVersion);
        panel.builder.ShowSettingsOptions();
        Assert.IsType<VRC_SceneDescriptor>(Selection.activeObject);
    }

    [Fact]
    public void WithoutSdk3TheBuilderIsRefused()
    {
        Open("");
        Assert.Null(panel.builder);
        Assert.StartsWith("This project is not setup correctly for SDK3.", panel.ErrorFeedback);
    }

    [Theory]
    [InlineData("Done", false)]
    [InlineData("Continue\nDone", true)]
    public void Sdk2DialogsStopAtDone(string answers, bool secondAsked)
    {
        // The first answer decides whether the second SDK2 dialog is reached at all.
        Open("VRC_SDK_VRCSDK3;VRC_SDK_VRCSDK2", answers);
        Assert.Equal(secondAsked, output.ToString().Contains("SDK2 Won't Export"));
    }

    [Fact]
    public void APublicWorldIsBlockedUntilReset()
    {
        // A stored public record named Sky under the scene's id. The first answer, Cancel,
        // declines the public-world dialog.
        File.WriteAllText(Path.Combine(WorldApi.Folder, "wrld_1.json"), """{"ID":"wrld_1","Name":"Sky","ReleaseStatus":"public"}""");
        Open(answers: "Cancel\nContinue", worldId: "wrld_1");
        Assert.Contains("Sky", Root.Q<Label>().text);
        // Pressing Reset has to lead to the build controls being laid out.
        Root.Q<Button>().Click();
        Assert.NotNull(Root.Q<IntegerField>("numClients"));
    }

    [Fact]
    public async Task BuildWritesTheSceneAndNeedsOneDescriptor()
    {
        Open();
        Assert.Equal("", await Api.Build());
        // The bundle lists live GameObjects in creation order: World from Open, then VRCPlayer
        // made while opening. Components are not GameObjects, so they are left out.
        Assert.Equal(["World", "VRCPlayer"], File.ReadAllLines(VRC_SdkBuilder.BundlePath));
        new GameObject("Second").AddComponent<VRC_SceneDescriptor>();
        // A second descriptor makes two scenes, and the error comes back as Build's result rather
        // than as an exception.
        Assert.Contains("exactly one", await Api.Build());
    }

    [Fact]
    public async Task TestingStartsTheClientsOfTheBuildSettingsOnTheLastBuild()
    {
        var log = Path.GetTempFileName();
        // A shell script that appends its arguments to the log. SetUnixFileMode makes this test
        // Unix-only.
        File.WriteAllText(log + ".sh", $"#!/bin/sh\necho \"$@\" >> {log}");
        File.SetUnixFileMode(log + ".sh", UnixFileMode.UserRead | UnixFileMode.UserExecute);
        EditorPrefs.SetString("LocalTestClientPath", log + ".sh");
        Open();
        // The constructor deleted the bundle, so testing the last build fails.
        await Api.TestLastBuild();
        Assert.Equal(SdkBuildState.Failure, panel.BuildState);
        // These assignments fire change events on the named controls. The two log lines and the
        // flags expected below show that the values reach the client launch.
        Root.Q<IntegerField>("numClients").value = 2;
        Root.Q<Toggle>("forceNonVR").value = Root.Q<Toggle>("enableWorldReload").value = true;
        Assert.Equal(DisplayStyle.None, Root.Q<VisualElement>("uploadDisabledBlock").style.display);
        await Api.BuildAndTest();
        // Clients run as separate processes, so the log is polled for up to five seconds.
        Assert.True(SpinWait.SpinUntil(() => File.ReadAllLines(log).Length == 2, 5000));
        // echo prints the arguments without the quotes that kept the bundle path a single
        // argument.
        Assert.Equal(VRC_SdkBuilder.BundlePath + " --no-vr --watch-worlds", File.ReadAllLines(log)[0]);
    }

    [Fact]
    public async Task BuildAndUploadStoresTheWorldUnderTheScenesId()
    {
        Open();
        // The upload writes the new id back into the pipeline manager, which TryGetSelectedWorld
        // then reads to load the record.
        await Api.BuildAndUpload(new VRCWorld { Name = "Sky" }, Path.GetTempFileName());
        var world = await VRCSdkControlPanel.TryGetSelectedWorld();
        Assert.Equal((panel.UploadSuccessFeedback, "Sky", Application.unityVersion), (world.ID, world.Name, world.Version));
    }

    [Fact]
    public async Task AFailedUploadIsReportedCleanedUpAndShown()
    {
        Open();
        // The absent thumbnail makes WorldApi's copy throw FileNotFoundException, which reaches
        // the caller.
        await Assert.ThrowsAsync<FileNotFoundException>(() => Api.BuildAndUpload(new VRCWorld(), "missing.png"));
        Assert.Equal((SdkUploadState.Failure, false), (panel.UploadState, File.Exists(VRC_SdkBuilder.BundlePath)));
        Assert.Contains("missing.png", panel.ErrorFeedback);
        Assert.Contains("Build & Publish Failed!", output.ToString());
    }

    [Fact]
    public async Task UploadErrorsAndCancelReachThePanel()
    {
        Open();
        await Assert.ThrowsAsync<FileNotFoundException>(() => Api.UploadLastBuild(new VRCWorld()));
        Api.CancelUpload();
        Assert.Equal("Upload cancelled.", panel.ErrorFeedback);
        // With only the SDK2 symbol defined, the upload reports through ErrorFeedback instead of
        // throwing.
        PlayerSettings.SetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone, "VRC_SDK_VRCSDK2");
        await Api.UploadLastBuild(new VRCWorld());
        Assert.Contains("VRCSDK2 was detected", panel.ErrorFeedback);
    }
}
