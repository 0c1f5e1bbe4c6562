using UnityEngine;
using UnityEngine.Rendering;

namespace AirFight
{
    // Heat haze support: a quarter-resolution copy of the camera target, taken
    // after the skybox and exposed as the global texture _HazeGrab that every
    // heat-haze surface samples.
    //
    // One grab per frame, and only on frames where some surface asked for it
    // through Request(). With no requester the command buffer stays empty.
    public class HeatHazeGrab : MonoBehaviour
    {
        public static HeatHazeGrab I;

        // Master switch for the grab.
        public static bool Enabled = true;

        /// <summary>
        /// The grab is the screen size divided by this, so 1920x1080 gives 480x270. Rebuild never
        /// goes below 24x16.
        /// </summary>
        private const int Div = 4;

        private CommandBuffer _cb;
        private RenderTexture _rt;
        private Camera _cam;

        // Frame on which Rebuild last allocated. _HazeReady stays 0 on that
        // frame, so shaders never sample a target that has not been written yet.
        private int _rebuildFrame = -1;

        /// <summary>
        /// This is the frame of the latest Request(). A grab runs only when it equals the current
        /// frame, and LateUpdate resets it to -1 afterwards.
        /// </summary>
        private int _wantFrame = -1;

        public int GrabWidth  => _rt != null ? _rt.width  : 0;
        public int GrabHeight => _rt != null ? _rt.height : 0;

        public bool BufferInstalled => _cb != null && _cam != null;
        public bool GrabbingThisFrame { get; private set; }

        public float CostFraction => 1f / (Div * Div);

        // Call per frame while something wants to sample the grab.
        public static void Request()
        {
            if (I == null || !Enabled) return;
            // Stamping the frame number rather than setting a flag means a request left over from
            // an earlier frame can never trigger a grab.
            I._wantFrame = Time.frameCount;
        }

        private void Awake()
        {
            I = this;
            Camera c = GetComponent<Camera>();
            if (c == null) c = Camera.main;
            Install(c);
        }

        // Same as Awake, callable from outside.
        public void ProbeInstall()
        {
            I = this;
            Camera c = GetComponent<Camera>();
            if (c == null) c = Camera.main;
            Install(c);
        }

        private void Install(Camera cam)
        {
            // An existing buffer makes this return, so Awake followed by ProbeInstall adds only
            // one buffer to the camera.
            if (cam == null || _cb != null) return;
            _cam = cam; // stored so OnDestroy can remove from it
            _cb = new CommandBuffer();
            _cb.name = "HeatHazeGrab";
            cam.AddCommandBuffer(CameraEvent.AfterSkybox, _cb);
            Rebuild();
        }

        // Called when the RT needs to exist / be reallocated.
        public void Rebuild()
        {
            if (_cb == null) return;
            int w = Mathf.Max(24, Screen.width / Div);
            int hgt = Mathf.Max(16, Screen.height / Div);
            // When the size is unchanged it returns early, so calling this every LateUpdate
            // reallocates only when the screen size changes.
            if (_rt != null && _rt.width == w && _rt.height == hgt) return;

            // The buffer is cleared first because its blit still targets the texture released
            // below.
            _cb.Clear(); // the old RT is about to die
            if (_rt != null)
            {
                _rt.Release();
                Object.Destroy(_rt);
                _rt = null;
            }
            // HDR when supported, so highlights above 1.0 survive the copy.
            bool hdr = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.DefaultHDR);
            RenderTextureFormat rtFmt = hdr ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default;
            _rt = new RenderTexture(w, hgt, 0, rtFmt, RenderTextureReadWrite.Default);
            _rt.name = "HazeGrab";
            _rt.filterMode = FilterMode.Bilinear;
            _rt.wrapMode = TextureWrapMode.Clamp;
            _rt.useMipMap = false;
            _rt.hideFlags = HideFlags.HideAndDontSave;
            _rt.Create();

            Shader.SetGlobalTexture("_HazeGrab", _rt);
            Shader.SetGlobalFloat("_HazeReady", 0f);
            _rebuildFrame = Time.frameCount;
        }

        private void LateUpdate()
        {
            if (_cb == null) return;
            // RT resize is decided here, at a frame boundary.
            Rebuild();

            bool grab = Enabled && _wantFrame == Time.frameCount && _rt != null;
            GrabbingThisFrame = grab;

            // The buffer is cleared every frame, so it holds at most one blit, and none on frames
            // without a request.
            _cb.Clear();
            if (grab)
            {
                // Copy what the camera has rendered so far into the grab.
                _cb.Blit(BuiltinRenderTextureType.CameraTarget, _rt);
                _cb.SetGlobalTexture("_HazeGrab", _rt);
            }
            // Requests from Update earlier in this frame have already been read. Each frame needs
            // a fresh Request().
            _wantFrame = -1;

            // _HazeReady gates the shaders between their fallback tint and the
            // grab; it stays 0 on the frame the target was reallocated.
            Shader.SetGlobalTexture("_HazeGrab", _rt);
            // On the frame Rebuild ran, _rebuildFrame equals frameCount, so this is 0 even when a
            // grab is queued.
            Shader.SetGlobalFloat("_HazeReady", grab && Time.frameCount > _rebuildFrame ? 1f : 0f);
        }

        private void OnDisable()
        {
            if (_cb == null) return;
            _cb.Clear();
            GrabbingThisFrame = false;
            Shader.SetGlobalFloat("_HazeReady", 0f);
        }

        private void OnDestroy()
        {
            if (_cb != null && _cam != null) _cam.RemoveCommandBuffer(CameraEvent.AfterSkybox, _cb);
            if (_cb != null) _cb.Release();
            _cb = null;
            if (_rt != null) { _rt.Release(); Object.Destroy(_rt); _rt = null; }
            if (I == this) I = null;
        }
    }
}
