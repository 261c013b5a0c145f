// Stand-in for the game's own classes (written for this project, not the game's code): the
// singletons, the chat flag, the world's input reader, the text channel and the avatar's outfit.
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>One instance of T, set in Awake or found on first use.</summary>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T I
    {
        get
        {
            if (_instance == null) _instance = FindObjectOfType<T>();
            return _instance;
        }
    }

    protected virtual void Awake() { _instance = this as T; }
}

/// <summary>The same for the game's networked singletons.</summary>
public abstract class NetworkSingleton<T> : MonoSingleton<T> where T : MonoBehaviour { }

/// <summary>Game-wide tasks; IsWriting is true while the player types in the chat.</summary>
public class TaskManager : MonoSingleton<TaskManager>
{
    public bool IsWriting;
}

/// <summary>Reads the world's input once a frame.</summary>
public class InputManager : MonoSingleton<InputManager>
{
    public bool IsMouseButton0Down { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() => IsMouseButton0Down = Input.GetMouseButtonDown(0);
}

/// <summary>The text channel; it knows the local avatar's customization controller.</summary>
public class TextChannelManager : NetworkSingleton<TextChannelManager>
{
    public CustomizationController MainCustomizationController;
}

/// <summary>Dresses an avatar; Current is the outfit it wears.</summary>
public class CustomizationController : MonoBehaviour
{
    public CustomizationData Current;

    public void ApplyCustomization(CustomizationData data) =>
        Current = data == null ? null : new CustomizationData(data);

    /// <summary>A new avatar starts in the loaded outfit.</summary>
    private void Start()
    {
        var data = MonoSingleton<DataManager>.I;
        if (Current == null && data != null && data.CustomizationData != null)
            ApplyCustomization(data.CustomizationData);
    }
}
