namespace Zenbevel.MsSql
{
}
