/*
 * Spawns copies of a prefab at terrain-relative positions, merges their meshes by material under
 * this object, and then removes the copies, leaving only the combined pieces under a
 * distance-based MilkLOD component. Start does all of this once. It instantiates each listed
 * instance as a child, marks the object static and mergeable, and runs the material combine. It
 * then gathers the children created after the instances into one MilkLOD group, optionally giving
 * each one a Unity LODGroup. Finally it destroys the instances and removes this component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorrevia.Utils.Batching {
    public class CreateGrass : MonoBehaviour {
        [System.Serializable]
        public struct TreeInstance {
            /// <summary>
            /// Position is a fraction of the terrain size, rotation is in radians about the up
            /// axis, and scale is applied uniformly.
            /// </summary>
            public Vector3 position;
            public float rotation;
            public float scale;
        }

        public GameObject Prefab;
        public Terrain Terrain;
        public List<TreeInstance> Trees;
        public float LODDistance;
        [RangeAttribute(0.0f, 1.0f)]
        [Tooltip("If the area visible is lower that this value, the object is hidden")]
        public float LODScreenArea;

        void Start() {
            List<GameObject> instances = new List<GameObject>();
            Transform lastChild = null;
            foreach ( var treeInstance in Trees ) {
                // Converts the normalized position to world space. For example, a terrain at (100,
                // 0, 200) with size (500, 50, 500) and position (0.5, 0, 0.2) gives (350, 0, 300).
                var tilePosition = Terrain.transform.position + Vector3.Scale(treeInstance.position, Terrain.terrainData.size);

                var newObject = (GameObject)Object.Instantiate(Prefab);
                newObject.name = Prefab.name;
                newObject.transform.localScale = new Vector3(treeInstance.scale, treeInstance.scale, treeInstance.scale);
                // Converts radians to degrees, so a rotation of π/2 gives 90 degrees.
                newObject.transform.localRotation = Quaternion.AngleAxis(treeInstance.rotation * 180f / Mathf.PI, Vector3.up);
                newObject.transform.position = tilePosition;
                newObject.transform.parent = transform;

                instances.Add(newObject);
                // Remembers the last instantiated child so the later loop can tell combined output
                // apart from the instances.
                lastChild = newObject.transform;
            }

            MilkStaticObject staticObj = gameObject.AddComponent<MilkStaticObject>();
            staticObj.isStatic = true;
            staticObj.AllowMerge = true;

            SceneUtils.SmartCombineByMaterial(gameObject, gameObject);
            MilkLOD milkLOD = gameObject.AddComponent<MilkLOD>();
            milkLOD.Groups = new List<MilkLOD.MilkLODGroup>(1);
            var group = new MilkLOD.MilkLODGroup();
            group.Distance = LODDistance;
            group.gameObjects = new List<GameObject>();

            // Walks the children from the end and stops at the last instance, so only children
            // added after the instances (by the combine call) go into the group. With no
            // instances, every child is taken.
            for ( int i = transform.childCount - 1; i >= 0; i-- ) {
                var child = transform.GetChild(i);
                if ( child == lastChild )
                    break;

                group.gameObjects.Add(child.gameObject);
                // A screen area of zero skips the Unity LODGroup, leaving only the MilkLOD group
                // entry for that child.
                if ( LODScreenArea > 0.0f ) {
                    var lodGroup = child.gameObject.AddComponent<LODGroup>();
                    lodGroup.fadeMode = LODFadeMode.CrossFade;
                    lodGroup.animateCrossFading = true;
                    lodGroup.SetLODs(new LOD[] { new LOD(LODScreenArea, child.gameObject.GetComponentsInChildren<Renderer>()) });
                }
            }
            milkLOD.Groups.Add(group);
            milkLOD.UpdateFPS = 5;
            milkLOD.BackDistanceFactor = 0.5f;
            milkLOD.UseLODBias = false;

            foreach ( var item in instances ) {
                Destroy(item);
            }
            // Removes only this component, not the game object, so the combined result stays in
            // the scene.
            Destroy(this);
        }
    }
}
