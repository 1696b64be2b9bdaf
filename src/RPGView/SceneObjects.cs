/*
 * Scene-wide lighting settings and placed objects, filled from the light and object records of
 * scene.txt by Scene.InitData.
 */
using System.Collections.Generic;
using Microsoft.DirectX;

namespace RPGView
{
    public class SceneObjects
    {
        public int lighting;            // 0 plain, 1 and 4 by the time, 2 pulsing, 3 fixed colour
        public int lr, lg, lb;
        public List<BuildComponent> bc = new List<BuildComponent>();

        // the map is flat: the ground plane
        public float GetMapHeight(Vector3 v)
        {
            return 0.0f;
        }
    }
}
