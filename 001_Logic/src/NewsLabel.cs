/*
 * Fills a news panel with the PC photo and builds localization keys from NewsLine plus "PC", so a
 * NewsLine of "Patch" reads "PatchPCContent" and "PatchPCTitle", with the PC footer after the
 * body.
 */
using UnityEngine;

class NewsLabel : MonoBehaviour
{
	public string NewsLine;
	public string PcFooter;
	public string ConsoleFooter;
	public UILabel TextLabel;
	public UILabel TitleLabel;
	public UITexture Photo;
	public Texture2D PhotoPc;
	
	private void Start()
	{
		Photo.mainTexture = this.PhotoPc;

		string footer = this.PcFooter;
		string platform = "PC";
		
		this.TextLabel.text = Localization.Get(this.NewsLine + platform + "Content") + "\n\n"       // Body of news
							+ Localization.Get(footer);
		this.TitleLabel.text = Localization.Get(this.NewsLine + platform + "Title");                // Title
	}
}
