/*
 * Implements the world side of the SDK control panel. It is registered with a panel instance,
 * fills in that panel's UIElements blocks for content info and local build settings, and exposes
 * build, test and upload entry points along with progress and state events. Settings such as
 * client count and world reload live on the shared _builder: the UI callbacks write to it, and
 * BuildState and UploadState read from it. RegisterBuilder has to run before any GUI or build
 * method, because nearly all of them dereference _builder. BuildAndUpload chains Build and
 * UploadLastBuild, and it uploads only when the build returns an empty or whitespace result.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using VRC.Core;
using VRC.SDK3.Editor.Elements;
using VRC.SDKBase;
using VRC.SDKBase.Editor;
using VRC.SDKBase.Editor.Api;
using VRC.SDKBase.Editor.Validation;
using VRC.SDKBase.Editor.Validation.Performance;
using VRC.Udon;
using ThreadState = System.Threading.ThreadState;
using UIElementButton = UnityEngine.UIElements.Button;
using UIElementCheckbox = UnityEngine.UIElements.Toggle;
using UIElementInteger = UnityEngine.UIElements.IntegerField;
using UIElementLabel = UnityEngine.UIElements.Label;
using UIElementObject = UnityEngine.UIElements.ObjectField;
using UIElementText = UnityEngine.UIElements.TextField;
using UIElementVisualElement = UnityEngine.UIElements.VisualElement;

namespace VRC.SDK3.Editor
{
    public partial class VRCSdkControlPanelWorldBuilder : IVRCSdkWorldBuilderApi, IVRCSdkControlPanelBuilder
    {
        /// <summary>
        /// The control panel this builder was registered with. RegisterBuilder sets it, and the GUI
        /// methods, ShowBuilder and the state properties all read it, so it stays null until
        /// registration.
        /// </summary>
        protected VRCSdkControlPanel _builder;
        /// <summary>
        /// Filled by FindScenes with every scene descriptor Resources.FindObjectsOfTypeAll can see,
        /// which includes inactive objects, not just ones in the active scene.
        /// </summary>
        protected VRC_SceneDescriptor[] _scenes;

        /// <summary>
        /// Root of the builder's UI block. CreateContentInfoGUI points it at the inner "block" of
        /// "v3Block", and CreateBuildGUI replaces it with its own root, so it reflects whichever of
        /// the two ran last.
        /// </summary>
        protected UIElementVisualElement _v3Block;
        protected PipelineManager[] _pipelineManagers;

        /// <summary>
        /// Progress bar display state. The implicit conversion from bool lets a bare true or false
        /// stand for a bar with only visibility set.
        /// </summary>
        struct ProgressBarStateData
        {
            private bool _visible;
            private string _text;
            private float _progress;

            public bool Visible { get => _visible; set => _visible = value; }
            public string Text { get => _text; set => _text = value; }
            public float Progress { get => _progress; set => _progress = value; }
            
            /// <summary>
            /// For example, assigning false yields Visible false, Text null and Progress 0, since
            /// the other fields keep their defaults.
            /// </summary>
            public static implicit operator ProgressBarStateData(bool visible)
            {
                return new ProgressBarStateData { _visible = visible };
            }
        }
        
        public virtual void SelectAllComponents(){}
        public virtual void ShowSettingsOptions()
        {
            EditorApplication.ExecuteMenuItem("WeldaRia SDK/World Settings");
        }

        /// <summary>
        /// Always reports this builder as usable, with an empty message.
        /// </summary>
        public virtual bool IsValidBuilder(out string message)
        {
            message = "";
            return true;
        }
        
        protected void FindScenes()
        {
            _scenes = Resources.FindObjectsOfTypeAll<VRC_SceneDescriptor>();
        }

        public virtual void ShowBuilder()
        {
            _builder.showWorldBuilderPanel = true;
            _builder.Repaint();
        }

        public virtual void RegisterBuilder(VRCSdkControlPanel baseBuilder)
        {
            _builder = baseBuilder;
        }

        /// <summary>
        /// The root argument is not used; the method shows a modal failure dialog and then repaints
        /// the panel.
        /// </summary>
        public void CreateBuilderErrorGUI(UIElementVisualElement root)
        {
            EditorUtility.DisplayDialog("Build & Publish Failed!", "An error occurred while attempting to build and publish your world content, please check the console for more information.", "OK");
            _builder.Repaint();
        }

        /// <summary>
        /// This is async void, so no caller observes exceptions raised here, including the one
        /// thrown when the player object cannot be created.
        /// </summary>
        public async void CreateContentInfoGUI(UIElementVisualElement root)
        {
            _v3Block = root.Q<UIElementVisualElement>("v3Block").Q<UIElementVisualElement>("block");

            var selectedWorld = await VRCSdkControlPanel.TryGetSelectedWorld();
            // When the selected world triggers the published-world warning, the whole panel
            // content is replaced by a blocking error block and none of the checks below run.
            if(await VRCSdkControlPanel.TryShowPublishedWorldWarning(selectedWorld))
            {
                root.Clear();
                var contentBlockingErrorBlock = new ContentBlockingErrorBlockVisual();
                // The callback reinitialises the panel and shows the builder panel only when the
                // panel has a builder, otherwise the content creator. It also clears all feedback
                // and upload progress back to their defaults.
                contentBlockingErrorBlock.BindElements(selectedWorld, async () =>
                {
                    root.Clear();
                    
                    // Reset SDK control panel
                    await VRCSdkControlPanel.InitVRCSdkControlPanel();
                    var sdkControlPanel = (VRCSdkControlPanel)EditorWindow.GetWindow(typeof(VRCSdkControlPanel));
                    sdkControlPanel.showBuilder = sdkControlPanel.builder != null;
                    sdkControlPanel.showWorldBuilderPanel = sdkControlPanel.builder != null;
                    sdkControlPanel.showContentCreator = sdkControlPanel.builder == null;
                    sdkControlPanel.ErrorFeedback = default;
                    sdkControlPanel.ErrorFeedbackRaw = default;
                    sdkControlPanel.UploadProgress = default;
                    sdkControlPanel.UploadSuccessFeedback = default;
                });
                root.Add(contentBlockingErrorBlock);
                return;
            }

            // The integrity check receives the flag recording an earlier invalid player prefab. On
            // failure the flag is reset and the player object is recreated, and a null result
            // aborts with an exception.
            if (!VRC.Tools.CheckSdkPlayerAssetIntegrity_SDK3(VRC_SdkBuilder.WasPlayerPrefabInvalid))
            {
                VRC_SdkBuilder.WasPlayerPrefabInvalid = false;
                GameObject newprefab = VRC_SdkBuilder.CreateVRCPlayerObject();
                if (newprefab == null)
                {
                    throw new Exception("Failed to create VRCPlayer object.");
                }
            }

#pragma warning disable CS0618
            // When SDK2 is detected, the user must pick "Continue" in the first dialog and
            // "Continue & Build" in the second to go on. "Done" in either dialog hides the content
            // creator and returns before the world reload toggle is configured.
            if (VRC_EditorTools.IsSDK2())
            {
#pragma warning restore CS0618
                string message =
                    "Non-Example VRCSDK2 avatars detected within your project. The SDK will only export example avatars from the VRCSDK2 folder. If you intend to build a world with the VRCSDK3, please remove any SDK2 avatars from your project.";
                bool confirmWarning = EditorUtility.DisplayDialog("SDK2 Not Supported", message, "Continue", "Done");

                if (confirmWarning)
                {
                    message =
                        "Non-example VRCSDK2 avatars will not be exported. If you need them, you must do them by exporting a unitypackage manually. If you intend to build a world with the VRCSDK3, please remove any SDK2 avatars from your project.";
                    confirmWarning = EditorUtility.DisplayDialog("SDK2 Won't Export", message, "Continue & Build", "Done");
                    if (!confirmWarning)
                    {
                        _builder.showContentCreator = false;
                        _builder.Repaint();
                        return;
                    }
                }
                else
                {
                    _builder.showContentCreator = false;
                    _builder.Repaint();
                    return;
                }
            }
            
            // The world reload toggle is shown only while running inside the editor.
            root.Q<VisualElement>("enableWorldReload").style.display = Application.isEditor ? DisplayStyle.Flex : DisplayStyle.None;
        }

        /// <summary>
        /// Copies the panel's current settings into the fields first, then registers change
        /// callbacks that write each edit back to _builder. The values therefore persist on the
        /// panel, not on these elements.
        /// </summary>
        public virtual void CreateBuildGUI(UIElementVisualElement root)
        {
            _v3Block = root;
            var numClientsField = root.Q<UIElementInteger>("numClients");
            var forceNonVrToggle = root.Q<UIElementCheckbox>("forceNonVR");
            var enableWorldReloadToggle = root.Q<UIElementCheckbox>("enableWorldReload");
            var localTestDisabledBlock = root.Q<UIElementVisualElement>("localTestDisabledBlock");
            var localTestDisabledText = root.Q<UIElementLabel>("localTestDisabledText");
            var uploadDisabledBlock = root.Q<UIElementVisualElement>("uploadDisabledBlock");
            var uploadDisabledText = root.Q<UIElementLabel>("uploadDisabledText");
            
            numClientsField.value = _builder.numClients;
            forceNonVrToggle.value = _builder.forceNonVR;
            // The force non-VR toggle is still synced both ways but never shown.
            forceNonVrToggle.visible = false;
            enableWorldReloadToggle.value = _builder.enableWorldReload;
            
            // The four local-test and upload notices appear while world reload is off and are
            // hidden while it is on. The callback below reapplies the same rule on every change.
            localTestDisabledBlock.style.display = enableWorldReloadToggle.value ? DisplayStyle.None :
                DisplayStyle.Flex;
            localTestDisabledText.style.display = enableWorldReloadToggle.value ? DisplayStyle.None :
                DisplayStyle.Flex;
            uploadDisabledBlock.style.display = enableWorldReloadToggle.value ? DisplayStyle.None :
                DisplayStyle.Flex;
            uploadDisabledText.style.display = enableWorldReloadToggle.value ? DisplayStyle.None :
                DisplayStyle.Flex;

            numClientsField.RegisterCallback<ChangeEvent<int>>(evt =>
            {
                _builder.numClients = evt.newValue;
            });

            forceNonVrToggle.RegisterCallback<ChangeEvent<bool>>(evt =>
            {
                _builder.forceNonVR = evt.newValue;
            });
            
            enableWorldReloadToggle.RegisterCallback<ChangeEvent<bool>>(evt =>
            {
                _builder.enableWorldReload = evt.newValue;
                
                localTestDisabledBlock.style.display = evt.newValue ? DisplayStyle.None : DisplayStyle.Flex;
                localTestDisabledText.style.display = evt.newValue ? DisplayStyle.None : DisplayStyle.Flex;
                uploadDisabledBlock.style.display = evt.newValue ? DisplayStyle.None : DisplayStyle.Flex;
                uploadDisabledText.style.display = evt.newValue ? DisplayStyle.None : DisplayStyle.Flex;
            });
        }

        public virtual void SetupExtraPanelUI(){}

        public event EventHandler<object> OnSdkBuildStart;
        public event EventHandler<string> OnSdkBuildProgress; 
        public event EventHandler<string> OnSdkBuildFinish;
        public event EventHandler<string> OnSdkBuildSuccess;
        public event EventHandler<string> OnSdkBuildError;
        public event EventHandler<SdkBuildState> OnSdkBuildStateChange;
        /// <summary>
        /// BuildState and UploadState pass straight through to the registered panel.
        /// </summary>
        public SdkBuildState BuildState => _builder.BuildState;
        public event EventHandler OnSdkUploadStart;
        public event EventHandler<(string status, float percentage)> OnSdkUploadProgress;
        public event EventHandler<string> OnSdkUploadFinish;
        public event EventHandler<string> OnSdkUploadSuccess;
        public event EventHandler<string> OnSdkUploadError;
        public event EventHandler<SdkUploadState> OnSdkUploadStateChange;
        public SdkUploadState UploadState => _builder.UploadState;

        /// <summary>
        /// BuildAndUpload treats an empty or whitespace result as permission to upload, so
        /// discarding the result loses that signal.
        /// </summary>
        [MustUseReturnValue]
        public async Task<string> Build()
        {
            return await BuildAllScenes(false);
        }

        /// <summary>
        /// Any exception from building or uploading raises OnSdkUploadError with its message,
        /// cleans up the build, repaints the panel and opens the control panel menu. It is then
        /// rethrown so the caller still sees the failure. A non-empty build result skips the upload
        /// without raising any event here.
        /// </summary>
        public async Task BuildAndUpload(VRCWorld world, string thumbnailPath = null, CancellationToken cancellationToken = default)
        {
            try
            {
                string result = await Build();
                if (string.IsNullOrWhiteSpace(result))
                {
                    await UploadLastBuild(world, thumbnailPath, cancellationToken);
                }
            }
            catch (Exception e)
            {
                OnSdkUploadError?.Invoke(this, e.Message);
                VRC_SdkBuilder.CleanUpBuild();
                VRCSdkControlPanel.RepaintIfOpen();
                EditorApplication.ExecuteMenuItem("WeldaRia SDK/Show Control Panel");
                throw;
            }
        }

        public async Task UploadLastBuild(VRCWorld world, string thumbnailPath = null, CancellationToken cancellationToken = default)
        {
#pragma warning disable CS0618
            // On SDK2 detection this reports through OnSdkUploadError and returns normally instead
            // of throwing, so BuildAndUpload's catch block does not run for this case.
            if (VRC_EditorTools.IsSDK2())
            {
#pragma warning restore CS0618
                OnSdkUploadError?.Invoke(this, "The VRC SDK was unable to build your world because the VRCSDK2 was detected within your project. Please build any SDK2 content as individual unitypackages and remove the assets before building with the VRCSDK3.");
                return;
            }

            await PerformCustomUpdate(world, thumbnailPath);
        }

        public async Task BuildAndTest()
        {
            // Differs from Build only in passing true as the first argument, and the returned
            // string is discarded.
            await BuildAllScenes(true);
        }

        public Task TestLastBuild()
        {
            // Passes false then true and returns the task directly instead of awaiting it.
            return BuildAllScenes(false, true);
        }

        /// <summary>
        /// Only repaints the panel and raises the upload error event with a fixed message, so
        /// OnSdkUploadError listeners receive a cancellation as an error.
        /// </summary>
        public void CancelUpload()
        {
            VRCSdkControlPanel.RepaintIfOpen();
            OnSdkUploadError?.Invoke(this, "Upload cancelled.");
        }
    }
}
