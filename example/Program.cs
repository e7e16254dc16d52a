using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CanonSDKTutorial;

namespace Example
{
    /// <summary>
    /// Hosts the control as the page does: asks whether it is safe for scripting, then runs each
    /// command-line argument ("Method arg1 arg2") as one script call and prints what it returns.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            Form form = new Form { Text = "CanonSDKUserControl", AutoSize = true };
            CanonSDKUserControl control = new CanonSDKUserControl();
            form.Controls.Add(control);

            Guid iidIDispatch = new Guid("00020400-0000-0000-c000-000000000046");
            int supported = 0, enabled = 0;
            int result = ((IObjectSafety)control).GetInterfaceSafetyOptions(ref iidIDispatch, ref supported, ref enabled);
            Console.WriteLine("GetInterfaceSafetyOptions(IDispatch): " + result + ", supported " + supported + ", enabled " + enabled);
            if (result != 0 || (enabled & 1) == 0)
            {
                Console.WriteLine("The control is not safe for scripting.");
                return 1;
            }

            form.Shown += (s, e) =>
            {
                foreach (string call in args)
                {
                    string[] words = call.Split(' ');
                    MethodInfo method = typeof(CanonSDKUserControl).GetMethods()
                        .First(m => m.Name == words[0] && m.GetParameters().Length == words.Length - 1);
                    // the script's strings are converted to the parameters' types, as IDispatch does
                    object[] values = method.GetParameters()
                        .Select((p, i) => Convert.ChangeType(words[i + 1], p.ParameterType == typeof(object) ? typeof(string) : p.ParameterType))
                        .ToArray();
                    Console.WriteLine(call + " => " + method.Invoke(control, values));
                }
            };
            Application.Run(form);
            return 0;
        }
    }
}
