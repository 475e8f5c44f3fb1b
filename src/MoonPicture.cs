/*
 * Plays a moon's video reel on a loop into one 256 by 256 render texture shared by every moon,
 * creating the player and texture lazily on first call; each call returns that same texture,
 * showing whichever clip was asked for last.
 */
using UnityEngine;
using UnityEngine.Video;

namespace ClickableTerminal;

/// <summary>
/// A moon's picture: its video reel, played looping into one small texture that every moon shares.
/// </summary>
internal static class MoonPicture
{
    private static VideoPlayer player;
    private static RenderTexture picture;

    internal static Texture For(SelectableLevel level) => For(level != null ? level.videoReel : null);

    internal static Texture For(VideoClip clip)
    {
        if (clip == null) return null;

        if (player == null)
        {
            GameObject gameObject = new GameObject("ClickableTerminalMoonPicture");
            // Survives scene loads, so the player is built once for the whole session.
            Object.DontDestroyOnLoad(gameObject);
            player = gameObject.AddComponent<VideoPlayer>();
            player.playOnAwake = false;
            player.isLooping = true;
            player.audioOutputMode = VideoAudioOutputMode.None;
            player.renderMode = VideoRenderMode.RenderTexture;
        }

        if (picture == null)
        {
            picture = new RenderTexture(256, 256, 0) { name = "ClickableTerminalMoonPicture" };
            picture.Create();
            player.targetTexture = picture;
        }

        // Asking again for the playing clip only resumes a stopped player, so repeated calls don't
        // restart the reel.
        if (player.clip != clip)
        {
            player.clip = clip;
            player.Play();
        }
        else if (!player.isPlaying) player.Play();

        return picture;
    }
}
