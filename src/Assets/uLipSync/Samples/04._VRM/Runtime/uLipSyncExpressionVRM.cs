/*
 * Declares an empty subclass of uLipSyncBlendShape that inherits all of its behaviour unchanged.
 */
using UnityEngine;

namespace uLipSync
{
public class uLipSyncExpressionVRM : uLipSyncBlendShape
{
}

}
