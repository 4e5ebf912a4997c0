/*
 * Declares how a menu object is created from an asset path under a parent transform.
 */
using UnityEngine;

namespace Fensalix.Asset
{
    public interface IAssetCache
    {
        GameObject InstantiateMenuObject(string path, Transform parent);
    }
}
