/*
 * Reads terrain splatmap weights at world positions and scatters tree instances where a chosen
 * texture is strong. GetTextureMix maps a world point to an alphamap cell and returns its
 * per-layer weights, and GetMainTexture picks the heaviest layer. Both GetTreePositions overloads
 * walk a jittered grid and raycast down to the terrain. They then filter by Perlin noise and
 * texture weight and scale by slope: one returns a flat list for PlantTrees, the other bins trees
 * into square groups.
 */
namespace Lorrevia.Utils
{
	using System.Collections.Generic;
	using UnityEngine;
	
    public static class TerrainUtils
    {
        public static float[] GetTextureMix(Terrain terrain, Vector3 worldPos)
        {
			
			var terrainData = terrain.terrainData;
			var terrainPos = terrain.transform.position;
		 
			// Example: a point 50 units from the terrain origin on a 100-unit terrain with a
			// 512-wide alphamap gives cell 256; the cast truncates toward zero.
			var mapX = (int)(((worldPos.x - terrainPos.x) / terrainData.size.x) * terrainData.alphamapWidth);
			var mapZ = (int)(((worldPos.z - terrainPos.z) / terrainData.size.z) * terrainData.alphamapHeight);
			
			
			// get the splatmap at our coords
			var splatmapData = terrainData.GetAlphamaps(mapX, mapZ, 1, 1);
			
			// The third dimension of the 1×1 result holds one weight per terrain layer.
			var cellMix = new float[splatmapData.GetUpperBound(2) + 1];
			
			for (int n = 0; n < cellMix.Length; n++)
			{
				cellMix[n] = splatmapData[0, 0, n];
			}
			return cellMix;
		}
		
        public static float[] GetTextureMix(Vector3 worldPos)
        {
			return GetTextureMix(Terrain.activeTerrain, worldPos);
		}
		
		
        public static int GetMainTexture(Vector3 worldPos)
        {
			return GetMainTexture(Terrain.activeTerrain, worldPos);
		}
		
		public static int GetMainTexture(Terrain terrain, Vector3 worldPos)
        {
			float[] mix = GetTextureMix(terrain, worldPos);
	 
			// Starting at 0 returns index 0 when every weight is 0, and ties keep the lower index.
			float maxVal = 0f;
			int maxIndex = 0;
			
			// loop through each mix value and find the maximum
			for(int n = 0; n < mix.Length; n++)
			{
				if(mix[n] > maxVal)
				{
					maxIndex = n;
					maxVal = mix[n];
				}
			}
			return maxIndex;

		}
		
        public static List<TreeInstance> GetTreePositions(Terrain terrain, int textureIndex, int maxSlope, float minScale, float maxScale, float density, float isolatePatches)
        {
			List<TreeInstance> instances = new List<TreeInstance>();
			
			// A null terrain or a density of zero or less gives an empty list.
			if (terrain != null && density > 0)
			{
				// Example: density 0.5 gives 2-unit cells, so a 100×100 terrain yields a 50×50
				// grid of candidate points.
				float cellSize = 1f / density;
				int N = Mathf.RoundToInt(terrain.terrainData.size.x / cellSize);
				int M = Mathf.RoundToInt(terrain.terrainData.size.z / cellSize);
				// TreeInstance is a struct, so each Add stores a copy of this reused value.
				TreeInstance tree = new TreeInstance();
				tree.prototypeIndex = 0;
				tree.color = Color.white;

				RaycastHit hitinfo = new RaycastHit();
				
				// This keeps maxSlope within 1 to 45 degrees and scales at least 0.1, with
				// maxScale never below minScale.
				maxSlope = Mathf.Clamp(maxSlope, 1, 45);
				minScale = Mathf.Max(0.1f, minScale);
				maxScale = Mathf.Max(minScale, maxScale);
				
				for (int i = 0; i < N; i++)
				{
					for (int j = 0; j < M; j++)
					{
						Vector3 loc = new Vector3(cellSize * 0.5f + i * cellSize, 0, cellSize * 0.5f + j * cellSize);
						// Cell centres are in terrain-local space and are jittered by up to a
						// quarter cell on each axis.
						loc += new Vector3(Random.Range(-0.25f, 0.25f) * cellSize, 0, Random.Range(-0.25f, 0.25f) * cellSize);
						
						// The ray runs from size.y above the terrain origin down to size.y below
						// it.
						if(Physics.Raycast(loc + Vector3.up * terrain.terrainData.size.y + terrain.transform.position, Vector3.down, out hitinfo, 2*terrain.terrainData.size.y))
						{
							// get surface normal Y
							float dotNormal = Mathf.Max(0, Vector3.Dot(hitinfo.normal, Vector3.up));
							
							// get degrees from surface normal
							float angle  = Mathf.Acos(dotNormal) * Mathf.Rad2Deg;
							
							loc.y = hitinfo.point.y - terrain.transform.position.y;

							// Example: a 15° slope with maxSlope 30 gives intensity 0.5; slopes at
							// or beyond maxSlope give 0.
							float intensity = 1-Mathf.Clamp01(angle/maxSlope);
							
							Terrain t = hitinfo.collider.GetComponent<Terrain>();
							// Only hits on a terrain with this terrain's data count, so any other
							// collider above the point drops it.
							if(t != null && t.terrainData == terrain.terrainData)
							{
								// The lookup uses this terrain and the world-space hit point.
								var textureMix = GetTextureMix(terrain, hitinfo.point);
								
								// The patch value lies roughly between 0.5 and 1, so
								// isolatePatches at or below 0.5 removes nothing.
								float patch = Mathf.PerlinNoise(loc.x, loc.z) * 0.5f + 0.5f;
								
								if(patch < isolatePatches)
									continue;
							
								// The texture weight must reach the patch value, which needs about
								// 0.5 or more.
								if(textureMix[textureIndex] < patch)
									continue;
									
								intensity *= textureMix[textureIndex];
								
								// Example: minScale 1, maxScale 2, intensity 0.5 and patch 0.8
								// give scale 1.4.
								float scale = Mathf.Lerp(minScale, maxScale, intensity * patch);
								tree.heightScale = tree.widthScale = scale;
								
								// Terrain tree positions are stored as 0 to 1 fractions of the
								// terrain size.
								tree.position = new Vector3(loc.x / terrain.terrainData.size.x, loc.y / terrain.terrainData.size.y, loc.z / terrain.terrainData.size.z);
								
								tree.rotation = Mathf.PI * 2 * Random.value;
								
								instances.Add(tree);
																	
							}
						}
						
					}
				}
			
			}
			return instances;
		}
		
		
        public struct TreeGroup
        {
			public Vector3 position;
			public List<TreeInstance> trees;
		}
		
		
		/// <summary>
		/// Uses the same per-cell placement inside groupArea squares; the square counts round up,
		/// so edge squares can reach past the terrain. Groups are added even when empty, but only
		/// when density is positive.
		/// </summary>
		public static List<TreeGroup> GetTreePositions(Terrain terrain, int textureIndex, int maxSlope, float minScale, float maxScale, float density, float groupArea, float isolatePatches)
        {
			
			var groups = new List<TreeGroup>();
			
			if (terrain != null)
			{
				
				int numGroups = Mathf.CeilToInt(terrain.terrainData.size.x / groupArea);
				int numGroupsZ = Mathf.CeilToInt(terrain.terrainData.size.z / groupArea);
				for (int j = 0; j < numGroups; j++)
				{
					for (int k = 0; k < numGroupsZ; k++)
					{
						if (density > 0)
						{
							var group = new TreeGroup();
							// The centre of the square in terrain-local space; y later becomes the
							// mean local height of its trees and stays 0 if there are none.
							group.position = new Vector3(groupArea*(j + 0.5f), 0, groupArea*(k + 0.5f));
							group.trees = new List<TreeInstance>();
							float h = 0;
							
							float cellSize = 1f / density;
							// Example: groupArea 10 and density 1 give a 10×10 grid per group.
							int N = Mathf.RoundToInt(groupArea / cellSize);
							int M = Mathf.RoundToInt(groupArea / cellSize);
							
							TreeInstance tree = new TreeInstance();
							tree.prototypeIndex = 0;
							tree.color = Color.white;

							RaycastHit hitinfo = new RaycastHit();
							
							maxSlope = Mathf.Clamp(maxSlope, 1, 45);
							minScale = Mathf.Max(0.1f, minScale);
							maxScale = Mathf.Max(minScale, maxScale);
							
							for (int i = 0; i < N; i++)
							{
								for (int  l = 0; l < M; l++)
								{
									Vector3 loc = new Vector3(cellSize * 0.5f + i * cellSize, 0, cellSize * 0.5f + l * cellSize);
									loc += group.position - new Vector3(groupArea * 0.5f, 0, groupArea * 0.5f);
									loc += new Vector3(Random.Range(-0.25f, 0.25f) * cellSize, 0, Random.Range(-0.25f, 0.25f) * cellSize);
									
									if(Physics.Raycast(loc + Vector3.up * terrain.terrainData.size.y + terrain.transform.position, Vector3.down, out hitinfo, 2*terrain.terrainData.size.y))
									{
										// get surface normal Y
										float dotNormal = Mathf.Max(0, Vector3.Dot(hitinfo.normal, Vector3.up));
										
										// get degrees from surface normal
										float angle  = Mathf.Acos(dotNormal) * Mathf.Rad2Deg;
										
										loc.y = hitinfo.point.y - terrain.transform.position.y;

										float intensity = 1-Mathf.Clamp01(angle/maxSlope);
										
										Terrain t = hitinfo.collider.GetComponent<Terrain>();
										if(t != null && t.terrainData == terrain.terrainData)
										{
											var textureMix = GetTextureMix(terrain, hitinfo.point);
											
											float patch = Mathf.PerlinNoise(loc.x, loc.z) * 0.5f + 0.5f;
											
											if(patch < isolatePatches)
												continue;
										
											if(textureMix[textureIndex] < patch)
												continue;
												
											intensity *= textureMix[textureIndex];
											
											float scale = Mathf.Lerp(minScale, maxScale, intensity * patch);
											tree.heightScale = tree.widthScale = scale;
											
											tree.position = new Vector3(loc.x / terrain.terrainData.size.x, loc.y / terrain.terrainData.size.y, loc.z / terrain.terrainData.size.z);
											
											tree.rotation = Mathf.PI * 2 * Random.value;
											
											h += loc.y;
											
											group.trees.Add(tree);
																				
										}
									}
									
								}
							}
							
							if (group.trees.Count > 0)
								group.position.y = h/group.trees.Count;
							
							groups.Add(group);
						
						}
					}
				}
			
			}
				
				
			
			return groups;
		}
		
		
		
        /// <summary>
        /// Replaces every existing tree instance with the list and flushes the terrain.
        /// </summary>
        public static void PlantTrees(Terrain terrain, List<TreeInstance> treeList)
        {
			if(terrain == null)
				return;
			terrain.terrainData.treeInstances = treeList.ToArray();
			terrain.Flush();
		}
		
		
		
		
		
		
		
		
	}
	
	
} /* namespace Lorrevia.Utils */
