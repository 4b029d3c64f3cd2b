/*
 * A process input or output parameter as the server API reports it.
 */
namespace Lanmeno.Beltaro.Server.Api.Model
{
    public class Parameter
    {
        public string Name { get; set; }

        public string TypeName { get; set; }

        public bool IsComplex { get; set; }

        public bool IsCollection { get; set; }
    }
}
