/*
 * Adapts the version-neutral calls of WordHelper to the Word 2000 interop methods. It reads the
 * positional parameters array built by the base class and forwards a leading part of it by
 * reference.
 */
using System;
using Microsoft.Office.Interop.Word;

namespace Com.EltaNex.Tools.Word
{
	class Word2000Helper:WordHelper
	{
		protected override _Document InternalOpen(Application wordApp,params object[] parameters)
		{
			// Null throws NullReferenceException rather than ArgumentNullException, like the other
			// helpers.
			if(wordApp == null) throw new NullReferenceException("the 'worApp' parameter is null");

			// Only the first 12 of the 16 values from WordHelper.Open are forwarded, FileName
			// through Visible, so OpenAndRepair, DocumentDirection, NoEncodingDialog and
			// XMLTransform are dropped; an array shorter than 12 throws IndexOutOfRangeException.
			return wordApp.Documents.Open2000(
				ref parameters[0],ref parameters[1],ref parameters[2],
				ref parameters[3],ref parameters[4],ref parameters[5],
				ref parameters[6],ref parameters[7],ref parameters[8],
				ref parameters[9],ref parameters[10],ref parameters[11]);
		}

		protected override void InternalSaveAs(_Document document,params object[] parameters)
		{
			if(document == null) throw new NullReferenceException("the 'document' parameter is null");
			if(parameters == null) throw new NullReferenceException("the 'parameters' parameter is null");

			Console.WriteLine("InternalClose.InternalSaveAs, Name = {0}",document.Name);
			// Elements 0 to 10, FileName through SaveAsAOCELetter, are forwarded, and the five
			// trailing options from Encoding to AddBiDiMarks are not passed.
			document.SaveAs2000(
				ref parameters[0],ref parameters[1],ref parameters[2],
				ref parameters[3],ref parameters[4],ref parameters[5],
				ref parameters[6],ref parameters[7],ref parameters[8],
				ref parameters[9],ref parameters[10]);
			Console.WriteLine("InternalClose.Exited, Name = {0}",document.Name);
		}

		protected override void InternalMerge(_Document document,string fileName, params object[] parameters)
		{
			if(document == null) throw new NullReferenceException("the 'document' parameter is null");
			Console.WriteLine("InternalMerge.Entered : Name = {0}",document.Name);
			document.Compare2000(fileName);
			document.Merge2000(fileName);
			Console.WriteLine("InternalMerge.Exited : Name = {0}",document.Name);
		}

		protected override void InternalClose(_Document document,params object[] parameters)
		{
			if(document == null) throw new NullReferenceException("the 'document' parameter is null");
			if(parameters == null) throw new NullReferenceException("the 'parameters' parameter is null");

			Console.WriteLine("InternalClose.Entered, Name = {0}",document.Name);
			
			Console.WriteLine("InternalClose.Exited, Name = {0}",document.Name);
		}
	}
}
