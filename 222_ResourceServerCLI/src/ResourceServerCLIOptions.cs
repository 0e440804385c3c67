/*
 * Holds the switches the parser fills in; the only switch, help, defaults to false.
 */
using RENNOTIX.Base.CommandLineParser;

namespace ResourceServerCLI
{
  class ResourceServerCLIOptions
  {
    [CommandLineSwitch("help", Description = "Show usage")]
    public bool Help { get { return this.m_help; } set { this.m_help = value; } }
    private bool m_help = false;
  }
}
