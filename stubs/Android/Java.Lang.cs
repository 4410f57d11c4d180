// Stand-in for Java.Lang.Object (Mono.Android): the base of the Java-side types the head derives from
// or is handed. Nothing of Java's object model is needed here.
namespace Java.Lang
{
    public class Object
    {
    }
}
