// Stand-in for Unity's built-in components and assets that the scripts use (Camera,
// SpriteRenderer, Sprite, AudioSource, AudioClip, Animator) and its inspector attributes. Nothing is
// drawn or heard: each keeps the state that the host can show.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An orthographic camera, 16:9 unless set.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get; set; } = 16f / 9f;
    }

    /// <summary>
    /// Shows a sprite in a colour.
    /// </summary>
    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    /// <summary>
    /// A picture asset; here only its name.
    /// </summary>
    public class Sprite : Object
    {
    }

    /// <summary>
    /// A sound asset; here only its name.
    /// </summary>
    public class AudioClip : Object
    {
    }

    /// <summary>
    /// An animator controller asset; here only its name.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
    }

    /// <summary>
    /// Plays clips; keeps what plays and the last one-shot.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }
        public AudioClip lastOneShot { get; private set; }

        public void Play() => isPlaying = clip != null;

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip clip) => lastOneShot = clip;
    }

    /// <summary>
    /// Keeps the parameters set and the state played on each layer; the host names the layers.
    /// </summary>
    public class Animator : Behaviour
    {
        public readonly List<string> layerNames = new List<string> { "Base Layer" };
        public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public readonly Dictionary<int, string> playing = new Dictionary<int, string>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public int GetLayerIndex(string layerName) => layerNames.IndexOf(layerName);

        public void Play(string stateName) => Play(stateName, 0, 0f);

        public void Play(string stateName, int layer, float normalizedTime) => playing[layer] = stateName;

        public void SetBool(string name, bool value) => parameters[name] = value;

        public void SetFloat(string name, float value) => parameters[name] = value;

        public void SetInteger(string name, int value) => parameters[name] = value;

        public void SetTrigger(string name) => parameters[name] = true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
    }

    /// <summary>
    /// Adding the component first adds the required one when it is missing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type requiredComponent) => type = requiredComponent;
    }
}
