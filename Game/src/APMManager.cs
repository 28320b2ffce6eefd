/// <summary>
/// 性能与错误上报: the update steps set the code (and a message) of a failure, and Run reports it as
/// a bug.
/// </summary>
public class APMManager
{
    public static int code;
    public static string code_msg;
    public static readonly APMManager Inst = new APMManager();

    public void Run()
    {
        GameLoader.DriverLogger.Error(string.Format("[APM] code:{0},msg:{1}", code, code_msg), true);
    }
}
