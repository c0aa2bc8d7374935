/*
 * The popup offering the high or low quality resource download. DataLoader closes it once the
 * files are downloaded; the choice itself is made in PopupSetting (RES_DL_HIGH/LOW), so nothing
 * opens this popup now.
 */
using UnityEngine;

public class PopupQualityselect : MonoBehaviour
{
}
