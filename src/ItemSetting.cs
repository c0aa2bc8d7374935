/*
 * Marks an in-game item button: NGUIClickListener plays no tap sound for it, as the item plays
 * its own.
 */
using UnityEngine;

public class ItemSetting : MonoBehaviour
{
}
