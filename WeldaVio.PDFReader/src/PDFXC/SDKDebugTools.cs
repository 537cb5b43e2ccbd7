/*
 * Console dumpers that recursively print a PDF object tree (IPXS_PDFVariant) or a settings node
 * tree (ICabNode) as indented text. Each recursion level adds two spaces, and a child is prefixed
 * with its array index or dictionary key. Both methods show a "Parent" entry as a placeholder
 * instead of following it.
 */
using PDFXEdit;
using System;

namespace WeldaVio.PDFReader.PDFXC
{
	public static class SDKDebugTools
	{
		private static void LogPdfVariant(IPXS_PDFVariant pdfVariant, int level = 0, string name = null)
		{
			// For example, level 2 gives four spaces of indent. The closing bracket uses the same
			// spacing, so it lines up with its parent's name.
			string levelSpacing = "".PadRight(level * 2, ' ');
			Console.Write(levelSpacing);
			if (name != null)
			{
				// The name and the value are written on one line, because the value's WriteLine
				// ends the line.
				Console.Write($"{name}: ");
			}

			switch (pdfVariant.Type)
			{
				case PXS_PDFVariantType.PDFVT_ARRAY:
					// The opening bracket follows the name on the same line, and each element is
					// printed one level deeper under its index.
					Console.WriteLine("[");
					for (uint i = 0; i < pdfVariant.Count; i++)
					{
						LogPdfVariant(pdfVariant[i], level + 1, i.ToString());
					}
					Console.WriteLine($"{levelSpacing}]");
					break;
				case PXS_PDFVariantType.PDFVT_DICT:
					Console.WriteLine("{");
					for (uint i = 0; i < pdfVariant.Count; i++)
					{
						// In PDF, Parent points back to an ancestor object, so following it would
						// recurse without end.
						if (pdfVariant.Dict_GetKey(i) == "Parent")
						{
							Console.WriteLine($"{levelSpacing}  Parent: {{ ... }}");
						}
						else
						{
							LogPdfVariant(pdfVariant[i], level + 1, pdfVariant.Dict_GetKey(i) ?? "?");
						}
					}
					Console.WriteLine($"{levelSpacing}}}");
					break;
				case PXS_PDFVariantType.PDFVT_STRING:
					Console.WriteLine(pdfVariant.GetString());
					break;
				case PXS_PDFVariantType.PDFVT_NAME:
					Console.WriteLine(pdfVariant.GetName() + " (name)");
					break;
				case PXS_PDFVariantType.PDFVT_NUMBER:
					Console.WriteLine(pdfVariant.GetDouble());
					break;
				case PXS_PDFVariantType.PDFVT_BOOL:
					// Booleans are printed through GetInt, so they show as numbers rather than
					// True or False.
					Console.WriteLine(pdfVariant.GetInt());
					break;
				case PXS_PDFVariantType.PDFVT_STREAM:
					// Only the word "Stream" is printed; the stream contents are never read.
					Console.WriteLine("Stream");
					break;
				default:
					// Any type not listed above prints just its enum name.
					Console.WriteLine(pdfVariant.Type);
					break;
			}
		}

		private static void LogICabNode(ICabNode node, int level = 0, string name = null)
		{
			string levelSpacing = "".PadRight(level * 2, ' ');
			Console.Write(levelSpacing);
			if (name != null)
			{
				Console.Write($"{name}: ");
			}

			switch (node.Type)
			{
				case CabDataTypeID.CTID_Array:
					Console.WriteLine("[");
					for (uint i = 0; i < node.Count; i++)
					{
						LogICabNode(node.SubNode[i], level + 1, i.ToString());
					}
					Console.WriteLine($"{levelSpacing}]");
					break;
				case CabDataTypeID.CTID_Dictionary:
					Console.WriteLine("{");
					for (int i = 0; i < node.Count; i++)
					{
						string key = node.ItemKey[i];
						// As in the PDF dumper, a Parent entry is replaced by a placeholder to
						// avoid following the back-link.
						if (key == "Parent")
						{
							Console.WriteLine($"{levelSpacing}  Parent: {{ ... }}");
						}
						else
						{
							LogICabNode(node.Item[i], level + 1, key);
						}
					}
					Console.WriteLine($"{levelSpacing}}}");
					break;
				case CabDataTypeID.CTID_Bool:
					Console.WriteLine(node.Bool);
					break;
				case CabDataTypeID.CTID_Int:
					Console.WriteLine(node.Int);
					break;
				case CabDataTypeID.CTID_Int64:
					Console.WriteLine(node.Int64);
					break;
				case CabDataTypeID.CTID_Double:
					Console.WriteLine(node.Double);
					break;
				case CabDataTypeID.CTID_String:
					Console.WriteLine(node.String);
					break;
				case CabDataTypeID.CTID_Stream:
					// Stream nodes are labelled but their data is not dumped.
					Console.WriteLine("Stream");
					break;
				case CabDataTypeID.CTID_Invalid:
					Console.WriteLine("Invalid");
					break;
				case CabDataTypeID.CTID_Unknown:
					Console.WriteLine("Uknown");
					break;
				default:
					// Node types with no case of their own print their enum value.
					Console.WriteLine(node.Type);
					break;
			}
		}
	}
}
