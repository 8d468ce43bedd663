/*
 * Declares a dual COM XML document interface. Load takes XML text and reports success, and Xml
 * returns the text. Five read-write settings govern parsing and namespace selection, and
 * SelectSingleNode returns its match as another IDOMDocument.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	[Guid("54265F20-18C2-4A86-AF6B-BAD15B17E733")]
	public interface IDOMDocument
	{
		bool Load(string xml);

		string Xml
		{
			get;
		}

		bool Async
		{
			get;
			set;
		}

		bool PreserveWhiteSpace
		{
			get;
			set;
		}

		bool ValidateOnParse
		{
			get;
			set;
		}

		bool ResolveExternals
		{
			get;
			set;
		}

		string SelectionNamespaces
		{
			get;
			set;
		}

		// ReSharper disable once InconsistentNaming
		IDOMDocument SelectSingleNode(string query);
	}
}
