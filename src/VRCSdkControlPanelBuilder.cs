/*
 * Shared contracts and helpers of the SDK editor: the panel builder interface, the build and
 * upload state enums, the world builder API with its events, the world record, and a blocking
 * element with a Reset button. The static helpers fix the one bundle path that every build
 * overwrites and later steps read. They also create and detect the VRCPlayer object by name, and
 * test the Standalone define symbols for SDK2.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using VRC.SDKBase.Editor.Api;

namespace VRC.SDKBase.Editor
{
    public interface IVRCSdkControlPanelBuilder
    {
        void ShowSettingsOptions();
        bool IsValidBuilder(out string message);
        void ShowBuilder();
        void RegisterBuilder(VRCSdkControlPanel baseBuilder);
        void CreateBuilderErrorGUI(VisualElement root);
        void CreateContentInfoGUI(VisualElement root);
        void CreateBuildGUI(VisualElement root);
        void SetupExtraPanelUI();
    }

    public enum SdkBuildState { Idle, Building, Success, Failure }

    public enum SdkUploadState { Idle, Uploading, Success, Failure }

    public static class VRC_SdkBuilder
    {
        public static bool WasPlayerPrefabInvalid;
        /// <summary>
        /// Recomputed on each access from the cache folder. The file name is fixed, so testing or
        /// uploading the last build uses whatever the previous build left there.
        /// </summary>
        public static string BundlePath => Path.Combine(Application.temporaryCachePath, "world.vrcw");

        public static GameObject CreateVRCPlayerObject() => new GameObject("VRCPlayer");

        /// <summary>
        /// File.Delete does not throw when the bundle is absent, so this can run before any build.
        /// </summary>
        public static void CleanUpBuild() => File.Delete(BundlePath);
    }

    public static class VRC_EditorTools
    {
        [Obsolete("SDK2 is not supported.")]
        public static bool IsSDK2() => PlayerSettings.GetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone).Split(';').Contains("VRC_SDK_VRCSDK2");
    }
}

namespace VRC
{
    public static class Tools
    {
        /// <summary>
        /// False whenever wasInvalid is set. Otherwise true only if some live GameObject is named
        /// VRCPlayer, the name CreateVRCPlayerObject uses.
        /// </summary>
        public static bool CheckSdkPlayerAssetIntegrity_SDK3(bool wasInvalid) =>
            !wasInvalid && Resources.FindObjectsOfTypeAll<GameObject>().Any(o => o.name == "VRCPlayer");
    }
}

namespace VRC.SDKBase.Editor.Api
{
    public interface IVRCSdkWorldBuilderApi
    {
        event EventHandler<object> OnSdkBuildStart;
        event EventHandler<string> OnSdkBuildProgress;
        event EventHandler<string> OnSdkBuildFinish;
        event EventHandler<string> OnSdkBuildSuccess;
        event EventHandler<string> OnSdkBuildError;
        event EventHandler<SdkBuildState> OnSdkBuildStateChange;
        SdkBuildState BuildState { get; }
        event EventHandler OnSdkUploadStart;
        event EventHandler<(string status, float percentage)> OnSdkUploadProgress;
        event EventHandler<string> OnSdkUploadFinish;
        event EventHandler<string> OnSdkUploadSuccess;
        event EventHandler<string> OnSdkUploadError;
        event EventHandler<SdkUploadState> OnSdkUploadStateChange;
        SdkUploadState UploadState { get; }
        Task<string> Build();
        Task BuildAndUpload(VRCWorld world, string thumbnailPath = null, CancellationToken cancellationToken = default);
        Task UploadLastBuild(VRCWorld world, string thumbnailPath = null, CancellationToken cancellationToken = default);
        Task BuildAndTest();
        Task TestLastBuild();
        void CancelUpload();
    }

    public class VRCWorld
    {
        public string ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Defaults to private, so a new record never triggers TryShowPublishedWorldWarning, which
        /// reacts only to "public".
        /// </summary>
        public string ReleaseStatus { get; set; } = "private";
        public string Version { get; set; }
    }
}

namespace VRC.SDK3.Editor.Elements
{
    public class ContentBlockingErrorBlockVisual : VisualElement
    {
        /// <summary>
        /// The label shows the world's name and id, and the Reset button runs onReset when clicked.
        /// </summary>
        public void BindElements(VRCWorld world, Action onReset)
        {
            Add(new Label { text = $"{world.Name} ({world.ID}) is public." });
            Add(new Button(onReset) { text = "Reset" });
        }
    }
}
