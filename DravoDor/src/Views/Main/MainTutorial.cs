/*
 * Plain data holder for one tutorial step: three settable strings, with no logic.
 */
namespace DravoDor.Views.Main
{
    public class MainTutorial
    {
        public string Instruction { get; set; }
        public string InstructionTitle { get; set; }
        public string ImageURL { get; set; }
    }
}
