/*
 * Adapts the world build panel for SDK3: extra panel setup only applies the render-pipeline
 * version options, and the builder counts as valid only when the SDK3 project check passes.
 */
#region

using UnityEditor;
using UnityEngine;
using UnityEngine.UI;
using VRC.Core;

#endregion

namespace VRC.SDK3.Editor
{
    public class VRCSdkControlPanelWorldBuilderV3 : VRCSdkControlPanelWorldBuilder
    {
        public override void SetupExtraPanelUI()
        {
            SetPipelineVersionOptions();
        }

        public override bool IsValidBuilder(out string message)
        {
            if (!CheckCompiledWithSDK3(true)) {
                message = "This project is not setup correctly for SDK3. Please go to Tools->WeldaRia SDK->Show Control Panel to do so.";
                return false;
            }

            // Callers get an empty message, never null, when the builder is valid.
            message = "";
            return true;
        }
    }
}
