/*
 * Instantiates effect prefabs from Resources "Effect/{name}" under the shared effectRoot and
 * caches each loaded prefab by name until cleanup.
 */
using System.Collections.Generic;
using UnityEngine;

// Creates effect prefabs (Resources "Effect/{name}") under effectRoot, in board space.
public static class EffectHelper
{
    public static Transform effectRoot;

    static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

    public static GameObject instantiateEffect(string name)
    {
        GameObject prefab;
        // A cached null entry is loaded again, so a prefab missing once is tried again on every
        // call.
        if (prefabs.TryGetValue(name, out prefab) == false || prefab == null)
        {
            prefab = Resources.Load<GameObject>("Effect/" + name);
            prefabs[name] = prefab;
        }

        // Without a prefab an empty GameObject is returned instead; SetParent with false keeps its
        // local position at zero under the root.
        GameObject effect = (prefab != null) ? Object.Instantiate(prefab, effectRoot) : new GameObject();
        effect.name = name;
        if (prefab == null && effectRoot != null)
            effect.transform.SetParent(effectRoot, false);

        return effect;
    }

    public static void cleanup()
    {
        // The cache and the root are cleared together, so effects made after this load fresh and
        // need a new root set first.
        effectRoot = null;
        prefabs.Clear();
    }
}
