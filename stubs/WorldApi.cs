// Stand-in for the world API server: world records (JSON), bundles and thumbnails in a folder,
// WORLD_API_DIR or by default under the system's temp folder.
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace VRC.SDKBase.Editor.Api
{
    /// <summary>
    /// Stores worlds as files in Folder: GetWorld reads a JSON record by ID, else null; UpdateWorld
    /// assigns missing IDs, copies files, writes records.
    /// </summary>
    public static class WorldApi
    {
        public static string Folder = Environment.GetEnvironmentVariable("WORLD_API_DIR") ?? Path.Combine(Path.GetTempPath(), "world-api");

        public static Task<VRCWorld> GetWorld(string id)
        {
            var path = Path.Combine(Folder, id + ".json");
            return Task.FromResult(File.Exists(path) ? JsonSerializer.Deserialize<VRCWorld>(File.ReadAllText(path)) : null);
        }

        public static async Task<VRCWorld> UpdateWorld(VRCWorld world, string bundlePath, string thumbnailPath, Action<string, float> onProgress)
        {
            world.ID ??= "wrld_" + Guid.NewGuid();
            Directory.CreateDirectory(Folder);
            if (thumbnailPath != null) File.Copy(thumbnailPath, Path.Combine(Folder, world.ID + Path.GetExtension(thumbnailPath)), true);
            onProgress("bundle", 0.5f);
            File.Copy(bundlePath, Path.Combine(Folder, world.ID + ".vrcw"), true);
            await File.WriteAllTextAsync(Path.Combine(Folder, world.ID + ".json"), JsonSerializer.Serialize(world));
            onProgress("done", 1);
            return world;
        }
    }
}
