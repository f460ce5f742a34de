/*
 * Pairs a gateway command with its string argument. The private setters mean Factory sets the
 * values and nothing changes them afterwards. ToString formats them as "(command, argument)" for
 * logs.
 */
using Mivatix.Utility.Model.Utility;

namespace OMSGateway.Model.Session
{
    public class C2GCommandItem
    {
        /// <summary>
        /// 要執行的Gateway Command
        /// </summary>
        public C2GCommand GWCommand { get; private set; }

        /// <summary>
        /// 執行Gateway Command所需的引數
        /// </summary>
        public string GWCommandArg { get; private set; }

        public override string ToString()
        {
            return $"({GWCommand}, {GWCommandArg})";
        }

        /// <summary>
        /// No check is made on commandArg, so a null argument is stored as is.
        /// </summary>
        public static C2GCommandItem Factory(C2GCommand command, string commandArg)
        {
            C2GCommandItem item = new C2GCommandItem
            {
                GWCommand = command,
                GWCommandArg = commandArg
            };
            return item;
        }
    }
}
