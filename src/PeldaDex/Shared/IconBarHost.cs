/*
 * Forwards Unity's OnGUI and OnDestroy callbacks for this GameObject to IconBar, passing the
 * object itself on each GUI call.
 */
using UnityEngine;

namespace PeldaDex.Shared;

/// <summary>
/// Keeps the shared bar's OnGUI calling for as long as it exists, and tells the bar when it is destroyed.
/// </summary>
internal sealed class IconBarHost : MonoBehaviour
{
    private void OnGUI() { IconBar.HostGUI(gameObject); }

    private void OnDestroy() { IconBar.HostDestroyed(); }
}
