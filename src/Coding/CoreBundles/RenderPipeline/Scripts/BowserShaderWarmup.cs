/*
 * Draws a mesh with every supported material in the configured list, four times per material with
 * each combination of shadow casting and receiving, on a grid 30 units in front of the main
 * camera. Graphics.DrawMesh queues these draws for the current frame. WarmupShaders does this at
 * most once per environment string. The record is a static list shared by all instances, so
 * another instance will not redraw an environment already handled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bowser
{
    public class BowserShaderWarmup
    {
        private BowserShaderWarmupMaterialList materialList;
        private Mesh warmUpMesh;
        private BowserShaderWarmupData data;

        public BowserShaderWarmup(BowserShaderWarmupData shaderWarmupData)
        {
            data = shaderWarmupData;
            materialList = data.materialList;
            warmUpMesh = data.warmUpMesh;
        }

        private void DrawAllMaterials()
        {
            Transform cameraTransform = Camera.main.transform;

            // With no material list the array stays empty: the grid size is then 0, the loop never
            // runs, and nothing is divided by zero.
            Material[] materials = new Material[0];

            if (materialList != null)
            {
                materials = materialList.materials;
            }

            // The grid width is the square root of the count, rounded down: 10 materials give 3,
            // and 1 to 3 materials give 1. It is at least 1 whenever the loop runs.
            int materialsArrayGridSize = (int)Mathf.Sqrt(materials.Length);

            for (int i = 0, c = materials.Length; i < c; i++)
            {
                Material material = materials[i];
                // Null entries and shaders not supported on the current platform are skipped.
                if (material != null && material.shader.isSupported)
                {
                    if (data.logWarmedUpShaders)
                    {
                        Debug.LogFormat("[ShaderWarmup] warming up shader {0}", material.shader.name);
                    }

                    // Draw the shaders at different locations so they don't all get culled
                    for (int p = 0, q = 4; p < q; p++)
                    {
                        // Integer math places cell i+p in the camera's local space. With a grid
                        // size of 3 and i=4, pass 0 lands at (0,0) and pass 1 (cell 5) at (0,1).
                        // The four passes of one material use consecutive cells, which overlap the
                        // cells of the next materials.
                        Vector3 pos = cameraTransform.TransformPoint(new Vector3(
                            ((i + p) / materialsArrayGridSize) - materialsArrayGridSize / 2,
                            ((i + p) % materialsArrayGridSize) - materialsArrayGridSize / 2,
                            30.0f));
                        // Every copy faces the same way as the camera.
                        Quaternion rot = Quaternion.LookRotation(cameraTransform.forward, cameraTransform.up);
                        Matrix4x4 trs = Matrix4x4.TRS(pos, rot, Vector3.one);

                        // A null camera draws in every camera, on layer 0. Each pass uses a
                        // different cast/receive pair, so the four passes cover all combinations.
                        switch (p)
                        {
                            case 0:
                                // first pass casts shadows without receiving them
                                Graphics.DrawMesh(
                                    mesh: warmUpMesh,
                                    matrix: trs,
                                    material: material,
                                    layer: 0,
                                    camera: null,
                                    submeshIndex: 0,
                                    properties: null,
                                    castShadows: UnityEngine.Rendering.ShadowCastingMode.On,
                                    receiveShadows: false
                                );
                                break;
                            case 1:
                                // second pass casts and receives shadows
                                Graphics.DrawMesh(
                                    mesh: warmUpMesh,
                                    matrix: trs,
                                    material: material,
                                    layer: 0,
                                    camera: null,
                                    submeshIndex: 0,
                                    properties: null,
                                    castShadows: UnityEngine.Rendering.ShadowCastingMode.On,
                                    receiveShadows: true
                                );
                                break;
                            case 2:
                                // third pass draws without shadows
                                Graphics.DrawMesh(
                                    mesh: warmUpMesh,
                                    matrix: trs,
                                    material: material,
                                    layer: 0,
                                    camera: null,
                                    submeshIndex: 0,
                                    properties: null,
                                    castShadows: UnityEngine.Rendering.ShadowCastingMode.Off,
                                    receiveShadows: false
                                );
                                break;
                            case 3:
                                // fourth pass only receives shadows
                                Graphics.DrawMesh(
                                    mesh: warmUpMesh,
                                    matrix: trs,
                                    material: material,
                                    layer: 0,
                                    camera: null,
                                    submeshIndex: 0,
                                    properties: null,
                                    castShadows: UnityEngine.Rendering.ShadowCastingMode.Off,
                                    receiveShadows: true
                                );
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matched by exact string through List.Contains.
        /// </summary>
        public void WarmupShaders(string environment)
        {
            if (!warmedUpSceneCombinations.Contains(environment))
            {
                DrawAllMaterials();
                warmedUpSceneCombinations.Add(environment);
                Debug.LogFormat("[ShaderWarmup] Warmed up shaders for scene combination {0}", environment);
            }
        }

        /// <summary>
        /// Static and never cleared here, so an environment stays marked for the lifetime of the
        /// process.
        /// </summary>
        private static List<string> warmedUpSceneCombinations = new List<string>();
    }
}
