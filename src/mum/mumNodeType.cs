/*
 * Four node kinds, numbered from one: root, text, title, item.
 */
namespace mum
{
  internal enum mumNodeType { mntRoot = 1, mntText = 2, mntTitle = 3, mntItem = 4 };
}
