/*
 * Scene components: an empty scene descriptor, and a pipeline manager storing the world's
 * blueprint id and pipeline version.
 */
using UnityEngine;

namespace VRC.SDKBase
{
    public class VRC_SceneDescriptor : MonoBehaviour { }
}

namespace VRC.Core
{
    public class PipelineManager : MonoBehaviour
    {
        public string blueprintId;
        public string pipelineVersion;
    }
}
