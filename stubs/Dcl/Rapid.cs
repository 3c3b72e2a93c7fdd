// Stand-in for the controller data layer: the symbol server of the RAPID domain.
using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
    public class Rapid : IDisposable
    {
        public static bool IsReservedWord(string word)
        {
            throw new NotImplementedException();
        }

        public static ValidIdentifierResult IsValidIdentifier(string name)
        {
            throw new NotImplementedException();
        }

        public SymbolData GetSymbolProperties(string symbolUrl)
        {
            throw new NotImplementedException();
        }

        public RobSymbolDynamic[] SearchSymbolsAndGetProperties(SearchPropertiesLimited props, string dataTypeUrl, string namePattern, string scopeUrl)
        {
            return new RobSymbolDynamic[0];
        }

        public SymbolInfo[] SearchSymbols(SearchPropertiesLimited props, string dataTypeUrl, string namePattern, string scopeUrl)
        {
            return new SymbolInfo[0];
        }

        public SymbolInfo[] SearchSymbols(SymbolSearchMethod method, SymbolSearchOutput output, TextPos pos, string scopeUrl, string dataTypeUrl, string name, SymbolType types, bool flag)
        {
            return new SymbolInfo[0];
        }

        public int SearchSymbolsNOfItems(SearchPropertiesLimited props, string dataTypeUrl, string scopeUrl, string namePattern)
        {
            return 0;
        }

        public int SearchSymbolsNOfItems(SearchPropertiesLimited props, string dataTypeUrl, string scopeUrl)
        {
            return 0;
        }

        public void Dispose()
        {
        }
    }
}
