/*
 * Plain data for one selectable view file; OK returns its FileName.
 */
namespace Welralin.GUI.WPF 
{
	public class ViewFileData 
	{
		public string FileName { get; set; }
		
		public string DisplayFileName { get; set; }
		
		public string FileType { get; set; }
	}
}
