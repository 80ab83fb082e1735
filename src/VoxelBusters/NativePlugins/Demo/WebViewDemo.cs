/*
 * Holds inspector-editable inputs for a web view demo: a URL, an HTML string, JavaScript to run, a
 * string to evaluate, and URL schemes.
 */
using UnityEngine;
using SimpleJSON;
using VoxelBusters.NativePlugins;
using VoxelBusters.NativePlugins.Internal;

namespace VoxelBusters.NativePlugins.Demo
{
	public class WebViewDemo : NPDisabledFeatureDemo
	{

		#region Properties

		[SerializeField]
		private 	string 							m_url;

		[SerializeField]
		[Multiline(6)]
		private 	string 							m_HTMLString;

		[SerializeField]
		private 	string 							m_javaScript;

		[SerializeField]
		private 	string 							m_evalString;

		/// <summary>
		/// Defaults to three schemes, which the inspector can replace.
		/// </summary>
		[SerializeField]
		private		string[]							m_schemeList					= new string[]
		{
			"unity",
			"mailto",
			"tel"
		};

		#endregion
	}
}
