/*
 * Holds one call-site entry read from the trace symbol file: the API name, symbol name, source
 * file and line number, all set at construction and exposed read-only.
 */
#pragma warning disable 1591		// disable Missing XML comments warning (in generated code)
namespace LorbeVan.CLProfiler
   {
   using System;

   public class SymbolInfo
      {

      private string _filename = "";
      private int _line = 0;
      private string _symbolName = "";
      private string _apiName = "";
      public SymbolInfo(string strAPIName, string symbolName, string filename,  int line)
         {
         _apiName = strAPIName;
         // Each "&nbsp;" in the file name becomes a plain space; filename must not be null,
         // because Replace is called on it.
         _filename = filename.Replace("&nbsp;", " ");
         _line = line;
         _symbolName = symbolName;
         }

      public string File
         {
         get
            {
            return _filename;
            }
         }
      public int Line
         {
         get
            {
            return _line;
            }
         }
      public string SymbolName
         {
         get
            {
            return _symbolName;
            }
         }
      public string APIName
         {
         get
            {
            return _apiName;
            }
         }       
      }      
   }
