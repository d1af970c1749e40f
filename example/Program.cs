// The start: does the editor's part, then runs JOB through the panel's builder and prints the panel.
using System;
using System.Linq;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using VRC.Core;
using VRC.SDK3.Editor.Elements;
using VRC.SDKBase;
using VRC.SDKBase.Editor;
using VRC.SDKBase.Editor.Api;

// The scene gets one World object that carries both a scene descriptor and a pipeline manager.
// WORLD_ID, when set, becomes its blueprint id, which TryGetSelectedWorld later uses to load the
// stored world.
var worldObject = new GameObject("World");
worldObject.AddComponent<VRC_SceneDescriptor>();
worldObject.AddComponent<PipelineManager>().blueprintId = Environment.GetEnvironmentVariable("WORLD_ID");
// Each argument after the command adds a bare named game object, which the stub build writes into
// the bundle as an extra line.
foreach (var name in args.Skip(1)) new GameObject(name);
PlayerSettings.SetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone, Environment.GetEnvironmentVariable("DEFINES") ?? "VRC_SDK_VRCSDK3");
// With echo as the local test client, build-test and test only print each client's arguments.
EditorPrefs.SetString("LocalTestClientPath", "echo");
EditorApplication.ExecuteMenuItem("WeldaRia SDK/Show Control Panel");

var panel = (VRCSdkControlPanel)EditorWindow.GetWindow(typeof(VRCSdkControlPanel));
// When the panel holds a content-blocking element, its message is printed and its first button is
// pressed.
if (panel.rootVisualElement.Q<ContentBlockingErrorBlockVisual>() is { } blocked)
{
    Console.WriteLine($"blocked: {blocked.Q<Label>().text}");
    blocked.Q<Button>().Click();
}
var api = panel.builder as IVRCSdkWorldBuilderApi;
var thumbnail = Environment.GetEnvironmentVariable("THUMBNAIL");
var world = await VRCSdkControlPanel.TryGetSelectedWorld() ?? new VRCWorld { Name = "Example World" };
object result = null;
try
{
    // api is null when the builder was refused. The commands below then throw, and the catch turns
    // the message into the printed result.
    api?.OnSdkBuildError += (_, error) => Console.WriteLine($"build error: {error}");
    // Only build and settings fill result. The other commands report through the panel fields
    // printed at the end, and an unknown or missing command does nothing.
    switch (args.FirstOrDefault())
    {
        case "build": result = await api.Build(); break;
        case "build-test": await api.BuildAndTest(); break;
        case "test": await api.TestLastBuild(); break;
        case "upload": await api.UploadLastBuild(world, thumbnail); break;
        case "build-upload": await api.BuildAndUpload(world, thumbnail); break;
        case "cancel": api.CancelUpload(); break;
        case "settings": panel.builder.ShowSettingsOptions(); result = Selection.activeObject?.name; break;
    }
}
catch (Exception e)
{
    result = e.Message;
}
Console.WriteLine($"world builder panel shown: {panel.showWorldBuilderPanel}, laid out: {panel.rootVisualElement.Q<VisualElement>("v3Block") != null}, build: {panel.BuildState}, upload: {panel.UploadState}");
Console.WriteLine($"ErrorFeedback: {panel.ErrorFeedback}\nUploadSuccessFeedback: {panel.UploadSuccessFeedback}\nresult: {result}");
