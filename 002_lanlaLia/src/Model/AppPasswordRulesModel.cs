/*
 * Holds password rule check results for length, number, lowercase, uppercase and symbol;
 * IsAllPassed is computed and is true only when all five pass.
 */
using System.Windows.Controls;

namespace lanlaLia.Model
{
    public class AppPasswordRulesModel
    {
        public bool IsLengthPassed { set; get; }
        public bool IsNumberPassed { set; get; }
        public bool IsLowercasePassed { set; get; }
        public bool IsUppercasePassed { set; get; }
        public bool IsSymbolPassed { set; get; }
        public bool IsAllPassed { get => IsLengthPassed && IsNumberPassed && IsLowercasePassed && IsUppercasePassed && IsSymbolPassed; }
    }
}
