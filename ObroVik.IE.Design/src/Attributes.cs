// The namespace of the designers' attributes, which two root designers import; none is used yet.
namespace ObroVik.IE.Design.Attributes
{
}
