namespace Zenbevel.Exceptions.MsSql
{
}
