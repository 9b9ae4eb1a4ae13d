// Stand-in for Unity's built-in components and assets: Animation with its clips and events,
// AudioSource/AudioClip, Camera, colliders, ParticleSystem, Material and textures.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
    }

    public sealed class AnimationClip : Object
    {
        readonly List<AnimationEvent> clipEvents = new List<AnimationEvent>();

        /// <summary>Length in seconds; the stand-in has no curves to measure it from.</summary>
        public float length { get; set; }

        public AnimationEvent[] events { get { return clipEvents.ToArray(); } }

        public void AddEvent(AnimationEvent e)
        {
            clipEvents.Add(e);
        }
    }

    /// <summary>Plays named clips; a clip's events go to the scripts on the object as messages
    /// when its time comes. Playing an unknown clip does nothing.</summary>
    public sealed class Animation : Behaviour
    {
        internal static readonly List<Animation> all = new List<Animation>();
        Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        AnimationClip current;
        float elapsed;
        int nextEvent;

        public Animation()
        {
            all.Add(this);
        }

        public bool isPlaying { get { return current != null; } }

        public void AddClip(AnimationClip clip, string newName)
        {
            clip.name = newName;
            clips[newName] = clip;
        }

        public bool Play(string animation)
        {
            if (!clips.TryGetValue(animation, out var clip)) return false;
            current = clip;
            elapsed = 0;
            nextEvent = 0;
            return true;
        }

        public void Stop()
        {
            current = null;
        }

        internal void Advance(float dt)
        {
            var playing = current;
            elapsed += dt;
            var events = playing.events.OrderBy(e => e.time).ToArray();
            while (nextEvent < events.Length && events[nextEvent].time <= elapsed + 1e-5f)
            {
                var e = events[nextEvent++];
                gameObject.SendMessage(e.functionName, e.stringParameter);
                if (current != playing) return;
            }
            if (elapsed >= playing.length - 1e-5f) current = null;
        }
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;

        public bool isPlaying { get; private set; }

        /// <summary>The last clip played with PlayOneShot and its volume, for a host to read.</summary>
        public AudioClip lastOneShot { get; private set; }
        public float lastOneShotVolume { get; private set; }

        /// <summary>
        /// In this stub isPlaying stays true until Stop or Pause, while in Unity it turns false
        /// once a non-looping clip ends.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            lastOneShot = oneShot;
            lastOneShotVolume = volume * volumeScale;
        }
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// This stub divides by the whole screen's size, as if every camera filled the screen;
        /// Unity measures against the camera's own pixel rect.
        /// </summary>
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public sealed class SphereCollider : Collider
    {
        public float radius;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size;
    }

    public sealed class ParticleSystem : Component
    {
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>A picture's size and bytes; nothing is drawn.</summary>
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public byte[] bytes { get; private set; }

        /// <summary>
        /// The bytes are kept undecoded and any non-empty array gives true, with width and height
        /// unchanged; Unity decodes PNG or JPG, resizes the texture and returns false on unreadable
        /// data.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            bytes = data;
            return data != null && data.Length > 0;
        }
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

        public Texture mainTexture { get; set; }

        public Vector2 GetTextureOffset(string propertyName)
        {
            return offsets.TryGetValue(propertyName, out var offset) ? offset : Vector2.zero;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            offsets[propertyName] = offset;
        }
    }
}
