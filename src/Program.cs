namespace com.garravik
{
    public class Program
    {
        public static void Main(string[] args)
        {
        }
    }
}
