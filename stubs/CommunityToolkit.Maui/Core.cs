// Stands in for CommunityToolkit.Maui.Core types (the package is not served): only the members the app uses.
namespace CommunityToolkit.Maui.Core;

public enum StatusBarStyle { Default, LightContent, DarkContent }
