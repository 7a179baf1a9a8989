using System.Xml;

namespace PRIVIVAN.Model
{
    //gleicht diese Klasse mit einer XML-Node ab.
    //z.B. wird so von allen TileEffects NAME, Image, PlaceholderImage und Description (insofern sie vorhanden sind) dargestellt
    public interface IExpandable
    {
        /// <summary>
        /// x may lack children the implementation reads. The XmlTools readers return defaults for
        /// those.
        /// </summary>
        void ExpandFromNode(XmlNode x);
    }

    //Ist der Inhalt eines Objekts mergable mit einem bestimmten anderen Typ
    //(z.B. int an int oder Skillmodifier an CharakterSkill)

    public interface IMergable<T>
    {
        /// <summary>
        /// The return type is void, so merging changes the receiver itself.
        /// </summary>
        void Merge(T m);
    }
}
