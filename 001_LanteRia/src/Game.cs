// jScrapGroup.cs and jSkydiver.cs import this namespace; none of the types they use come from it.
namespace Game
{
}
