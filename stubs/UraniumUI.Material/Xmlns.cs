// Stand-in for UraniumUI.Material: maps the material XAML namespace to this stand-in's controls.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.enisn-projects.io/dotnet/maui/uraniumui/material", "UraniumUI.Material.Controls")]
