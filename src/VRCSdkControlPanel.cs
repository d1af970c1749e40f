/*
 * Editor window hosting the world builder. Opening it through its menu item creates the window,
 * whose CreateGUI stores it in a static field and then builds the panel through that field.
 * Initialization validates a new world builder, wires its upload events into the window's feedback
 * fields, and attaches the named build controls before calling the builder's GUI methods. The
 * static helpers load the scene's world through the first pipeline manager's blueprint id, and ask
 * for confirmation before a public world is replaced.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using VRC.Core;
using VRC.SDK3.Editor;
using VRC.SDKBase.Editor.Api;

namespace VRC.SDKBase.Editor
{
    public class VRCSdkControlPanel : EditorWindow
    {
        /// <summary>
        /// Set only by CreateGUI. InitVRCSdkControlPanel and RepaintIfOpen reach the window through
        /// it, so initialization needs CreateGUI to have run first.
        /// </summary>
        static VRCSdkControlPanel window;

        public IVRCSdkControlPanelBuilder builder;
        public bool showBuilder, showWorldBuilderPanel, showContentCreator;
        public int numClients = 1;
        public bool forceNonVR, enableWorldReload;
        public string ErrorFeedback, ErrorFeedbackRaw, UploadSuccessFeedback;
        public float UploadProgress;
        public SdkBuildState BuildState;
        public SdkUploadState UploadState;

        [MenuItem("WeldaRia SDK/Show Control Panel")]
        static void ShowControlPanel()
        {
            var panel = (VRCSdkControlPanel)GetWindow(typeof(VRCSdkControlPanel));
            // The error GUI is built only when a builder exists and ErrorFeedback holds a message,
            // whether from validation or from a later upload error event.
            if (!string.IsNullOrEmpty(panel.ErrorFeedback)) panel.builder?.CreateBuilderErrorGUI(panel.rootVisualElement);
        }

        [MenuItem("WeldaRia SDK/World Settings")]
        static void ShowWorldSettings() => Selection.activeObject = Resources.FindObjectsOfTypeAll<VRC_SceneDescriptor>().FirstOrDefault();

        void CreateGUI()
        {
            window = this;
            InitVRCSdkControlPanel();
        }

        public static Task InitVRCSdkControlPanel()
        {
            var worldBuilder = new VRCSdkControlPanelWorldBuilderV3();
            worldBuilder.RegisterBuilder(window);
            // IsValidBuilder writes its message straight into ErrorFeedback, on refusal and on
            // success alike. A refused builder is dropped, and the content creator view is flagged
            // instead of the builder.
            window.builder = worldBuilder.IsValidBuilder(out window.ErrorFeedback) ? worldBuilder : null;
            window.showBuilder = window.showWorldBuilderPanel = window.builder != null;
            window.showContentCreator = window.builder == null;
            // Without a builder the window stays empty: no events are wired and no controls are
            // added.
            if (window.builder == null) return Task.CompletedTask;

            // From here on, upload errors, progress and the new world id land in the fields that
            // the error GUI and callers read.
            worldBuilder.OnSdkUploadError += (_, error) => window.ErrorFeedback = error;
            worldBuilder.OnSdkUploadProgress += (_, progress) => window.UploadProgress = progress.percentage;
            worldBuilder.OnSdkUploadSuccess += (_, worldId) => window.UploadSuccessFeedback = worldId;
            worldBuilder.ShowBuilder();

            var root = window.rootVisualElement;
            var block = new VisualElement { name = "block" };
            // Callers find these controls by name, such as Q<IntegerField>("numClients") in the
            // tests, so the names are part of the contract.
            foreach (var element in new[]
                     {
                         new IntegerField { name = "numClients" }, new Toggle { name = "forceNonVR" }, new Toggle { name = "enableWorldReload" },
                         new VisualElement { name = "localTestDisabledBlock" }, new Label { name = "localTestDisabledText" },
                         new VisualElement { name = "uploadDisabledBlock" }, new Label { name = "uploadDisabledText" },
                     })
                block.Add(element);
            var v3Block = new VisualElement { name = "v3Block" };
            v3Block.Add(block);
            root.Add(v3Block);

            worldBuilder.CreateBuildGUI(root);
            worldBuilder.CreateContentInfoGUI(root);
            worldBuilder.SetupExtraPanelUI();
            return Task.CompletedTask;
        }

        public static void RepaintIfOpen() => window?.Repaint();

        /// <summary>
        /// Reads only the first live pipeline manager. A missing manager or an empty blueprint id
        /// gives null without asking WorldApi, while a blueprint id such as "wrld_1" loads that
        /// world's stored record.
        /// </summary>
        public static async Task<VRCWorld> TryGetSelectedWorld()
        {
            var worldId = Resources.FindObjectsOfTypeAll<PipelineManager>().FirstOrDefault()?.blueprintId;
            return string.IsNullOrEmpty(worldId) ? null : await WorldApi.GetWorld(worldId);
        }

        /// <summary>
        /// True means the caller should stop, and that happens only when the world is public and
        /// its dialog is declined. A null or non-public world gives false without showing the
        /// dialog, because &amp;&amp; short-circuits.
        /// </summary>
        public static Task<bool> TryShowPublishedWorldWarning(VRCWorld world) =>
            Task.FromResult(world?.ReleaseStatus == "public" && !EditorUtility.DisplayDialog("Published World",
                $"{world.Name} is public: a new build replaces it for everyone.", "Continue", "Cancel"));
    }
}
