/*
 * Top gallery menu: each section method builds the matching handler, wraps it in a GalleryListMenu
 * panel and pushes it onto the PanelManager stack, while Back pops the current panel.
 */
using UnityEngine;

public class GalleryMenu : MonoBehaviour {
    public void Characters()
    {
        // Characters and Monsters share one handler type and differ only by team.
        PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new GalleryCharacterHandler(Teams.Survivors)), true, false);
    }

    public void Flashlights()
    {
        PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new GalleryFlashlightHandler()), true, false);
    }

    public void Monsters()
    {
        PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new GalleryCharacterHandler(Teams.Monster)), true, false);
    }

    public void Levels()
    {
        PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new GalleryLevelHandler()), true, false);
    }

    public void Totems()
    {
        PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new GalleryTotemHandler()), true, false);
    }

    public void Documents()
    {

    }

    public void Back()
    {
        PanelManager.Instance.Pop(true);
    }
}
