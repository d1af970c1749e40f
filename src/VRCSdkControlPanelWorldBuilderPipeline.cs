/*
 * Build, test and upload steps of the world builder. Build and upload states are written to
 * _builder and announced through the matching state-change events. A build needs exactly one entry
 * in _scenes and writes the shared bundle file, and a test starts the configured number of local
 * clients on that file. An upload sends the bundle through WorldApi and writes the returned id
 * into every pipeline manager; SetPipelineVersionOptions fills that array beforehand.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEditor;
using UnityEngine;
using VRC.Core;
using VRC.SDKBase.Editor;
using VRC.SDKBase.Editor.Api;

namespace VRC.SDK3.Editor
{
    public partial class VRCSdkControlPanelWorldBuilder
    {
        /// <summary>
        /// Failures come back as the error text rather than being thrown, and success returns an
        /// empty string. The method is not async, so an exception from writing the bundle or
        /// starting a client escapes the call itself.
        /// </summary>
        protected Task<string> BuildAllScenes(bool testAfterBuild, bool testLastBuild = false)
        {
            void SetState(SdkBuildState state) { _builder.BuildState = state; OnSdkBuildStateChange?.Invoke(this, state); }

            Task<string> Fail(string error)
            {
                SetState(SdkBuildState.Failure);
                OnSdkBuildError?.Invoke(this, error);
                return Task.FromResult(error);
            }

            var bundlePath = VRC_SdkBuilder.BundlePath;
            // testLastBuild skips the scene check and the build, and reuses the bundle already on
            // disk.
            if (!testLastBuild)
            {
                FindScenes();
                // Two descriptors, for instance, fail with "...not 2." before the state ever
                // becomes Building.
                if (_scenes.Length != 1) return Fail($"The scene must hold exactly one scene descriptor, not {_scenes.Length}.");
                SetState(SdkBuildState.Building);
                OnSdkBuildStart?.Invoke(this, _scenes[0]);
                OnSdkBuildProgress?.Invoke(this, "Writing the bundle");
                BuildPipeline.BuildAssetBundle(bundlePath);
                SetState(SdkBuildState.Success);
                OnSdkBuildSuccess?.Invoke(this, bundlePath);
                OnSdkBuildFinish?.Invoke(this, "Build finished");
            }

            if (testAfterBuild || testLastBuild)
            {
                if (!File.Exists(bundlePath)) return Fail("There is no last build to test.");
                // Clients are started without waiting for them. With numClients 2 and both toggles
                // on, the client runs twice with the quoted bundle path followed by " --no-vr
                // --watch-worlds"; zero or less starts none.
                for (var i = 0; i < _builder.numClients; i++)
                    System.Diagnostics.Process.Start(EditorPrefs.GetString("LocalTestClientPath"),
                        $"\"{bundlePath}\"{(_builder.forceNonVR ? " --no-vr" : "")}{(_builder.enableWorldReload ? " --watch-worlds" : "")}");
            }

            return Task.FromResult("");
        }

        protected async Task PerformCustomUpdate(VRCWorld world, string thumbnailPath)
        {
            void SetState(SdkUploadState state) { _builder.UploadState = state; OnSdkUploadStateChange?.Invoke(this, state); }

            try
            {
                // Inside the try, so a missing bundle still ends in the Failure state.
                if (!File.Exists(VRC_SdkBuilder.BundlePath)) throw new FileNotFoundException("There is no last build to upload.");
                SetState(SdkUploadState.Uploading);
                OnSdkUploadStart?.Invoke(this, EventArgs.Empty);
                // Needs at least one pipeline manager; an empty array throws here and also ends in
                // Failure.
                world.Version = _pipelineManagers[0].pipelineVersion;
                world = await WorldApi.UpdateWorld(world, VRC_SdkBuilder.BundlePath, thumbnailPath, (status, percentage) => OnSdkUploadProgress?.Invoke(this, (status, percentage)));
                // Storing the returned id lets TryGetSelectedWorld find the uploaded world later.
                foreach (var pipelineManager in _pipelineManagers) pipelineManager.blueprintId = world.ID;
                SetState(SdkUploadState.Success);
                OnSdkUploadSuccess?.Invoke(this, world.ID);
                OnSdkUploadFinish?.Invoke(this, "Upload finished");
            }
            catch
            {
                // The original exception is rethrown unchanged, leaving the reporting to the
                // caller.
                SetState(SdkUploadState.Failure);
                throw;
            }
        }

        protected bool CheckCompiledWithSDK3(bool log)
        {
            var compiled = PlayerSettings.GetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone).Split(';').Contains("VRC_SDK_VRCSDK3");
            if (!compiled && log) Debug.Log("The project does not define VRC_SDK_VRCSDK3.");
            return compiled;
        }

        protected void SetPipelineVersionOptions()
        {
            _pipelineManagers = Resources.FindObjectsOfTypeAll<PipelineManager>();
            foreach (var pipelineManager in _pipelineManagers) pipelineManager.pipelineVersion = Application.unityVersion;
        }
    }
}
