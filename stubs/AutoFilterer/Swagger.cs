// Stand-in for the AutoFilterer package, which NuGet does not serve here: only the members this repository calls.
using Swashbuckle.AspNetCore.SwaggerGen;

namespace AutoFilterer.Swagger
{
    public static class SwaggerGenOptionsExtensions
    {
        /// <summary>
        /// The API explorer already lists each filter property as its own query parameter,
        /// so nothing needs adding here.
        /// </summary>
        public static SwaggerGenOptions UseAutoFiltererParameters(this SwaggerGenOptions options) => options;
    }
}
