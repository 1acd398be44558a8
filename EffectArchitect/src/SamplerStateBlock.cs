using Microsoft.Xna.Framework.Graphics;

namespace Effect_Architect
{
	/// <summary> A sampler state block. </summary>
	internal struct SamplerStateBlock
	{
		/// <summary>
		/// One bit per tracked property, bits 0 through 9.
		/// </summary>
		private const int ChangeCount = 10;

		private const uint MaskAddressU = 1U << 0;

		private const uint MaskAddressV = 1U << 1;

		private const uint MaskAddressW = 1U << 2;

		private const uint MaskMagFilter = 1U << 3;

		private const uint MaskMinFilter = 1U << 4;

		private const uint MaskMipFilter = 1U << 5;

		private const uint MaskBorderColor = 1U << 6;

		private const uint MaskMaxAnisotropy = 1U << 7;

		private const uint MaskMaxMipLevel = 1U << 8;

		private const uint MaskMipMapLevelOfDetailBias = 1U << 9;

		private TextureAddressMode addressU;

		private TextureAddressMode addressV;

		private TextureAddressMode addressW;

		private TextureFilter magFilter;

		private TextureFilter minFilter;

		private TextureFilter mipFilter;

		private Color borderColor;

		private int maxAnisotropy;

		private int maxMipLevel;

		private float mipMapLevelOfDetailBias;

		/// <summary>
		/// A bit is set only when a setter stores a value different from the current one;
		/// CaptureState clears it, ApplyState neither reads nor clears it.
		/// </summary>
		private uint changeMask;

		/// <summary> Gets or sets the address u-coordinate wrapping mode for the specified 2D Cartesian surface. </summary>
		public TextureAddressMode AddressU
		{
			get
			{
				return this.addressU;
			}

			set
			{
				// Assigning the same value leaves the bit as it was, so a property set to its
				// current value is not counted as a change.
				this.changeMask |= (this.addressU != value) ? SamplerStateBlock.MaskAddressU : 0;
				this.addressU = value;
			}
		}

		/// <summary> Gets or sets the address v-coordinate wrapping mode for the specified 2D Cartesian surface. </summary>
		public TextureAddressMode AddressV
		{
			get
			{
				return this.addressV;
			}

			set
			{
				this.changeMask |= (this.addressV != value) ? SamplerStateBlock.MaskAddressV : 0;
				this.addressV = value;
			}
		}

		/// <summary> Gets or sets the address w-coordinate wrapping mode for use with 3D textures. </summary>
		public TextureAddressMode AddressW
		{
			get
			{
				return this.addressW;
			}

			set
			{
				this.changeMask |= (this.addressW != value) ? SamplerStateBlock.MaskAddressW : 0;
				this.addressW = value;
			}
		}

		/// <summary> Gets or sets the magnification filter for a SamplerState. </summary>
		public TextureFilter MagFilter
		{
			get
			{
				return this.magFilter;
			}

			set
			{
				this.changeMask |= (this.magFilter != value) ? SamplerStateBlock.MaskMagFilter : 0;
				this.magFilter = value;
			}
		}

		/// <summary> Gets or sets the minification filter for a SamplerState. </summary>
		public TextureFilter MinFilter
		{
			get
			{
				return this.minFilter;
			}

			set
			{
				this.changeMask |= (this.minFilter != value) ? SamplerStateBlock.MaskMinFilter : 0;
				this.minFilter = value;
			}
		}

		/// <summary> Gets or sets the mipmap filter for a SamplerState. </summary>
		public TextureFilter MipFilter
		{
			get
			{
				return this.mipFilter;
			}

			set
			{
				this.changeMask |= (this.mipFilter != value) ? SamplerStateBlock.MaskMipFilter : 0;
				this.mipFilter = value;
			}
		}

		/// <summary> Gets or sets the border color for the specified SamplerState. </summary>
		public Color BorderColor
		{
			get
			{
				return this.borderColor;
			}

			set
			{
				this.changeMask |= (this.borderColor != value) ? SamplerStateBlock.MaskBorderColor : 0;
				this.borderColor = value;
			}
		}

		/// <summary> Gets or sets the maximum anisotropy for the specified SamplerState. </summary>
		public int MaxAnisotropy
		{
			get
			{
				return this.maxAnisotropy;
			}

			set
			{
				this.changeMask |= (this.maxAnisotropy != value) ? SamplerStateBlock.MaskMaxAnisotropy : 0;
				this.maxAnisotropy = value;
			}
		}

		/// <summary> Gets or sets the most detailed mipmap level for the specified SamplerState. </summary>
		public int MaxMipLevel
		{
			get
			{
				return this.maxMipLevel;
			}

			set
			{
				this.changeMask |= (this.maxMipLevel != value) ? SamplerStateBlock.MaskMaxMipLevel : 0;
				this.maxMipLevel = value;
			}
		}

		/// <summary> Gets or sets the mipmap level-of-detail (LOD) bias for the specified SamplerState. </summary>
		public float MipMapLevelOfDetailBias
		{
			get
			{
				return this.mipMapLevelOfDetailBias;
			}

			set
			{
				this.changeMask |= (this.mipMapLevelOfDetailBias != value) ? SamplerStateBlock.MaskMipMapLevelOfDetailBias : 0;
				this.mipMapLevelOfDetailBias = value;
			}
		}




		/// <summary>
		/// Reads all ten values from the device's sampler at samplerIndex and clears the change
		/// mask, so the block then mirrors that sampler with no pending changes.
		/// </summary>
		public void CaptureState(GraphicsDevice device, int samplerIndex)
		{
			this.addressU = device.SamplerStates[samplerIndex].AddressU;
			this.addressV = device.SamplerStates[samplerIndex].AddressV;
			this.addressW = device.SamplerStates[samplerIndex].AddressW;
			this.magFilter = device.SamplerStates[samplerIndex].MagFilter;
			this.minFilter = device.SamplerStates[samplerIndex].MinFilter;
			this.mipFilter = device.SamplerStates[samplerIndex].MipFilter;
			this.borderColor = device.SamplerStates[samplerIndex].BorderColor;
			this.maxAnisotropy = device.SamplerStates[samplerIndex].MaxAnisotropy;
			this.maxMipLevel = device.SamplerStates[samplerIndex].MaxMipLevel;
			this.mipMapLevelOfDetailBias = device.SamplerStates[samplerIndex].MipMapLevelOfDetailBias;
			this.changeMask = 0u;
		}

		/// <summary>
		/// Writes all ten values whatever the change mask says, so state that was never captured or
		/// set goes out as the struct defaults.
		/// </summary>
		public void ApplyState(GraphicsDevice device, int samplerIndex)
		{
			device.SamplerStates[samplerIndex].AddressU = this.addressU;
			device.SamplerStates[samplerIndex].AddressV = this.addressV;
			device.SamplerStates[samplerIndex].AddressW = this.addressW;
			device.SamplerStates[samplerIndex].MagFilter = this.magFilter;
			device.SamplerStates[samplerIndex].MinFilter = this.minFilter;
			device.SamplerStates[samplerIndex].MipFilter = this.mipFilter;
			device.SamplerStates[samplerIndex].BorderColor = this.borderColor;
			device.SamplerStates[samplerIndex].MaxAnisotropy = this.maxAnisotropy;
			device.SamplerStates[samplerIndex].MaxMipLevel = this.maxMipLevel;
			device.SamplerStates[samplerIndex].MipMapLevelOfDetailBias = this.mipMapLevelOfDetailBias;
		}

		/// <summary> A change state delegate. </summary>
		/// <param name="device"> The device. </param>
		/// <param name="samplerIndex"> Zero-based index of the sampler. </param>
		/// <param name="state"> State of the device. </param>
		private delegate void ChangeStateDelegate(GraphicsDevice device, ref int samplerIndex, ref SamplerStateBlock state);
	}
}
