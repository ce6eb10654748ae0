namespace Engine
{
	/// <summary>
	/// Adds a graphic name to a resource.
	/// </summary>
	public class GraphicAndResource : Resource
	{
		private string _graphic;
		public string Graphic { get { return _graphic; } set { _graphic = value; } }
	}
}
