/*
 * Declares a subclass with no members, so it behaves exactly like its base, uLipSyncBlendShape.
 */
using UnityEngine;

namespace uLipSync
{
public class uLipSyncBlendShapeVRM : uLipSyncBlendShape
{
}

}
