// The start of the example: hands the syroNex app to the stand-in phone (stubs/Android), which boots it
// and runs the commands read from stdin.
public static class Program
{
    public static int Main(string[] args) => Android.Phone.Main(typeof(syroNex.clsApplication).Assembly, args);
}
