/*
 * Adapts WordHelper's calls to the Word XP interop API. Each override rejects null arguments, then
 * spreads the positional parameters array into the by-reference arguments of the matching Word
 * method. Open uses the Open2002 overload, while SaveAs, Merge and Close use the standard methods.
 * Values Word writes to these ref arguments land in the array built by the base class, not in the
 * caller's variables.
 */
using System;
using Microsoft.Office.Interop.Word;

namespace Com.EltaNex.Tools.Word
{
	class Word2002Helper:WordHelper
	{
		protected override _Document InternalOpen(Application wordApp,params object[] parameters)
		{
			if(wordApp == null) throw new NullReferenceException("the 'worApp' parameter is null");
			if(parameters == null) throw new NullReferenceException("the 'parameters' parameter is null");

			// Indices 0 to 14, FileName through NoEncodingDialog, are forwarded, and the sixteenth
			// value, XMLTransform, is left out.
			return wordApp.Documents.Open2002(
				ref parameters[0],ref parameters[1],ref parameters[2],
				ref parameters[3],ref parameters[4],ref parameters[5],
				ref parameters[6],ref parameters[7],ref parameters[8],
				ref parameters[9],ref parameters[10],ref parameters[11],
				ref parameters[12],ref parameters[13],ref parameters[14]);
		}

		protected override void InternalSaveAs(_Document document,params object[] parameters)
		{
			if(document == null) throw new NullReferenceException("the 'document' parameter is null");
			if(parameters == null) throw new NullReferenceException("the 'parameters' parameter is null");

			// All 16 values from WordHelper.SaveAs are forwarded, FileName through AddBiDiMarks.
			document.SaveAs(
				ref parameters[0],ref parameters[1],ref parameters[2],
				ref parameters[3],ref parameters[4],ref parameters[5],
				ref parameters[6],ref parameters[7],ref parameters[8],
				ref parameters[9],ref parameters[10],ref parameters[11],
				ref parameters[12],ref parameters[13],ref parameters[14],
				ref parameters[15]);
		}

		protected override void InternalMerge(_Document document,string fileName, params object[] parameters)
		{
			if(document == null) throw new NullReferenceException("the 'document' parameter is null");
			if(parameters == null) throw new NullReferenceException("the 'parameters' parameter is null");

			// fileName goes by value ahead of the four ref values MergeTarget,
			// DetectFormatChanges, UseFormattingFrom and AddToRecentFiles.
			document.Merge(fileName,
				ref parameters[0],ref parameters[1],ref parameters[2],
				ref parameters[3]);
		}

		protected override void InternalClose(_Document document,params object[] parameters)
		{
			if(document == null) throw new NullReferenceException("the 'document' parameter is null");
			if(parameters == null) throw new NullReferenceException("the 'parameters' parameter is null");

			document.Close(
				ref parameters[0],ref parameters[1],
				ref parameters[2]);
		}
	}
}
