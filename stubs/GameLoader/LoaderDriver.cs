// Stand-in for the game's next stage: the driver loads this assembly, adds LoaderDriver to its own
// object and calls Setup, handing over; here it only keeps and logs what it received.
using System.Linq;
using UnityEngine;

public class LoaderDriver : MonoBehaviour
{
    public string cfgXml;
    public string commonXml;
    public bool flag;
    public object[] args;

    public void Setup(string cfgXml, string commonXml, bool flag, object[] args)
    {
        this.cfgXml = cfgXml;
        this.commonXml = commonXml;
        this.flag = flag;
        this.args = args;
        Debug.Log(string.Format("[LoaderDriver] Setup: cfg.xml {0} chars, common.xml {1} chars, {2}, args: {3}",
            cfgXml.Length, commonXml.Length, flag,
            string.Join(", ", args.Select(a => a is string[] ? ((string[])a).Length + " language lines" : a ?? "null"))));
    }
}
