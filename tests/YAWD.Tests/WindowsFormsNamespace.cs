// Dal.cs imports System.Windows.Forms and uses none of it; this empty namespace lets it compile here.
namespace System.Windows.Forms
{
}
