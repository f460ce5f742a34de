/*
 * Holds two hint-rule check results; IsAllPassed is true only when both are true.
 */
namespace lanlaLia.Model
{
    public class AppPasswordHintRulesModel
    {
        public bool IsAllPassed { get=> IsLengthPassed && IsNotContainPasswordPassed; }

        public bool IsLengthPassed { set; get; }
        public bool IsNotContainPasswordPassed { set; get; }
    }
}
