using GameNetcodeStuff;

using UnityEngine;

namespace ClickableTerminal;

/// <summary>
/// Screen adjustments around the terminal: renders the player's view at the
/// full screen height, eases the camera's field of view so the terminal fills
/// the view, and keeps the terminal screen lit while nobody is using it.
/// </summary>
internal class ScreenTweaks(Terminal terminal, RectTransform frame) {
    /// <summary>
    /// Rate of the field-of-view easing. At 60 frames a second each step covers a tenth of the
    /// remaining gap; Lerp clamps t, so a step slower than a sixth of a second jumps straight to
    /// the target.
    /// </summary>
    private const float Ease = 6f;

    private readonly Terminal terminal = terminal;
    private readonly RectTransform frame = frame;
    private RenderTexture? sharp;
    private float zoom;

    /// <summary>
    /// Zero makes the next LateUpdate start easing from the camera's current field of view rather
    /// than a stale value.
    /// </summary>
    internal void Opened() => zoom = 0;

    internal void LateUpdate(bool pageShown) {
        // Hide the terminal's own scrollbar while a page is shown.
        if (pageShown && terminal.scrollBarCanvasGroup != null) {
            terminal.scrollBarCanvasGroup.alpha = 0;
        }

        PlayerControllerB? player = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
        Camera? camera = player != null ? player.gameplayCamera : null;
        if (camera == null) {
            return;
        }
        if (Settings.SharpTerminal.Value) {
            Sharpen(camera);
        }
        if (Settings.ZoomToScreen.Value) {
            // Ease toward the angle that fits the screen.
            zoom = Mathf.Lerp(zoom > 0 ? zoom : camera.fieldOfView, FovThatFits(camera), Ease * Time.deltaTime);
            camera.fieldOfView = zoom;
        }
    }

    internal void KeepScreenOn() {
        if (!Settings.ScreenAlwaysOn.Value || terminal.terminalInUse || terminal.terminalUIScreen == null) {
            return;
        }
        if (!terminal.terminalUIScreen.gameObject.activeSelf) {
            terminal.terminalUIScreen.gameObject.SetActive(true);
        }
        if (terminal.terminalLight != null && !terminal.terminalLight.enabled) {
            terminal.terminalLight.enabled = true;
        }
    }

    private void Sharpen(Camera camera) {
        RenderTexture? source = terminal.playerScreenTexHighRes;
        HUDManager? hud = HUDManager.Instance;
        // Only worth doing when the screen is taller than the terminal's own texture; otherwise
        // the game's texture is left in place.
        if (source == null || hud == null || hud.playerScreenTexture == null || Screen.height <= source.height) {
            return;
        }
        // Width keeps the source aspect: a 1024 by 512 source on a 1080-high screen gives 2160 by
        // 1080.
        int height = Screen.height, width = Mathf.RoundToInt((float)height * source.width / source.height);
        // Rebuilt only when the screen size changes. The old texture is released first so each
        // resize does not leak one.
        if (sharp == null || sharp.width != width || sharp.height != height) {
            Release();
            // Starting from the source descriptor keeps its format and depth and changes only the
            // size.
            RenderTextureDescriptor shape = source.descriptor;
            shape.width = width;
            shape.height = height;
            sharp = new RenderTexture(shape) { name = "ClickableTerminalScreen", filterMode = source.filterMode, wrapMode = source.wrapMode };
            sharp.Create();
        }
        // Point both the HUD image and the camera at the sharper texture.
        hud.playerScreenTexture.texture = sharp;
        camera.targetTexture = sharp;
    }

    /// <summary>Frees the sharper render texture.</summary>
    internal void Release() {
        if (sharp != null) {
            sharp.Release();
            Object.Destroy(sharp);
            sharp = null;
        }
    }

    /// <summary>
    /// The vertical angle that just covers the terminal's frame from the camera.
    /// </summary>
    private float FovThatFits(Camera camera) {
        frame.GetWorldCorners(Corners);
        float tan = 0;
        foreach (Vector3 corner in Corners) {
            Vector3 local = camera.transform.InverseTransformPoint(corner);
            // Dividing by a depth near or below zero would blow the angle up, so the current angle
            // is kept until every corner is in front.
            if (local.z <= .01f) {
                return camera.fieldOfView; // a corner behind us; no angle holds it yet
            }
            // The field of view is vertical, so a horizontal tangent is divided by the aspect to
            // get the vertical angle that also covers the width.
            tan = Mathf.Max(tan, Mathf.Abs(local.y) / local.z, Mathf.Abs(local.x) / local.z / camera.aspect);
        }
        // Kept between 15 and 70 degrees.
        return Mathf.Clamp(2 * Mathf.Atan(tan / .88f) * Mathf.Rad2Deg, 15, 70);
    }

    /// <summary>
    /// Shared buffer reused every frame to avoid an allocation; GetWorldCorners fills exactly four
    /// entries.
    /// </summary>
    private static readonly Vector3[] Corners = new Vector3[4];
}
