/*
 * Names two rendering backends, Vulkan and DX11, with the values 0 and 1.
 */
namespace MelbeVik.Helpers
{
	public enum eGameRenderingBackend
	{
		Vulkan,
		DX11
	}
}
