/*
 * Combines meshes by material under every MilkLODAuto in a hierarchy, innermost first, either on
 * Start when BatchOnStart is set or whenever BatchLOD is called directly. Each MilkLODAuto gets a
 * new child named Root as the combine target. A shared list records which components have been
 * processed, so nested ones are combined only once even though their parents find them again.
 */
using Lorrevia.Utils;
using System.Collections.Generic;
using UnityEngine;

public class MilkStaticCombine : MonoBehaviour {
    public bool BatchOnStart = false;

    void Start() { 
        if ( BatchOnStart )
            BatchLOD( gameObject );
    }

    public static void BatchLOD( GameObject levelGO ) {
        List<MilkLODAuto> processedLods = new List<MilkLODAuto>();
        var batchers = levelGO.GetComponentsInChildren<MilkLODAuto>();
        foreach ( var batcher in batchers ) {
            BatchLOD( batcher, processedLods );
        }       
    }

    public static void BatchLOD( MilkLODAuto mla, List<MilkLODAuto> processedLods ) {
        if ( processedLods.Contains( mla ) )
            return;

        // Children are combined before their parent, so the parent's combine sees their results.
        // GetComponentsInChildren includes mla itself, which is why it is skipped.
        var childBatchers = mla.GetComponentsInChildren<MilkLODAuto>();
        foreach ( var childBatcher in childBatchers ) {
            if ( childBatcher == mla )
                continue;
            if ( processedLods.Contains( childBatcher ) )
                continue;
            BatchLOD( childBatcher, processedLods );
        }

        GameObject root = new GameObject( "Root" );
        root.transform.parent = mla.transform;
        root.transform.Reset();

        SceneUtils.SmartCombineByMaterial( mla.gameObject, root, null, true );

        processedLods.Add( mla );
    }
}
