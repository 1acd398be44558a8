/*
 * Holds a snapshot of one sampler slot's ten settings that can be read from and written back to an
 * XNA GraphicsDevice. CaptureState copies the slot and clears changeMask. After that, each
 * property setter ORs in that property's bit when the new value differs from the stored one.
 * ApplyState writes all ten fields back to the slot.
 */
using Microsoft.Xna.Framework.Graphics;

namespace FxArchitect.Xna_3_1
{
    /// <summary>
    /// As a value type, each copy carries its own fields and mask, so setters called on a copy
    /// leave the original unchanged.
    /// </summary>
    public struct SamplerStateBlock
    {
        /// <summary>
        /// One bit per setting, occupying bits 0 through 9 of changeMask.
        /// </summary>
        const int ChangeCount = 10;
        /// <summary>
        /// Each mask is a distinct single bit; for example, changing MinFilter sets bit 4, which
        /// has the value 16.
        /// </summary>
        const uint MaskAddressU = (1 << 0);
        const uint MaskAddressV = (1 << 1);
        const uint MaskAddressW = (1 << 2);
        const uint MaskMagFilter = (1 << 3);
        const uint MaskMinFilter = (1 << 4);
        const uint MaskMipFilter = (1 << 5);
        const uint MaskBorderColor = (1 << 6);
        const uint MaskMaxAnisotropy = (1 << 7);
        const uint MaskMaxMipLevel = (1 << 8);
        const uint MaskMipMapLevelOfDetailBias = (1 << 9);

        TextureAddressMode addressU;
        TextureAddressMode addressV;
        TextureAddressMode addressW;
        TextureFilter magFilter;
        TextureFilter minFilter;
        TextureFilter mipFilter;
        Color borderColor;
        int maxAnisotropy;
        int maxMipLevel;
        float mipMapLevelOfDetailBias;

        /// <summary>
        /// Bits only accumulate through OR in the setters, and only CaptureState clears them, so
        /// changing a value and then restoring it still leaves its bit set.
        /// </summary>
        uint changeMask;

        /// <summary>
        /// The comparison runs before the assignment; assigning the value already held adds no bit.
        /// </summary>
        public TextureAddressMode AddressU { get { return addressU; } set { changeMask |= (addressU != value) ? MaskAddressU : 0; addressU = value; } }
        public TextureAddressMode AddressV { get { return addressV; } set { changeMask |= (addressV != value) ? MaskAddressV : 0; addressV = value; } }
        public TextureAddressMode AddressW { get { return addressW; } set { changeMask |= (addressW != value) ? MaskAddressW : 0; addressW = value; } }
        public TextureFilter MagFilter { get { return magFilter; } set { changeMask |= (magFilter != value) ? MaskMagFilter : 0; magFilter = value; } }
        public TextureFilter MinFilter { get { return minFilter; } set { changeMask |= (minFilter != value) ? MaskMinFilter : 0; minFilter = value; } }
        public TextureFilter MipFilter { get { return mipFilter; } set { changeMask |= (mipFilter != value) ? MaskMipFilter : 0; mipFilter = value; } }
        public Color BorderColor { get { return borderColor; } set { changeMask |= (borderColor != value) ? MaskBorderColor : 0; borderColor = value; } }
        public int MaxAnisotropy { get { return maxAnisotropy; } set { changeMask |= (maxAnisotropy != value) ? MaskMaxAnisotropy : 0; maxAnisotropy = value; } }
        public int MaxMipLevel { get { return maxMipLevel; } set { changeMask |= (maxMipLevel != value) ? MaskMaxMipLevel : 0; maxMipLevel = value; } }
        /// <summary>
        /// Because a NaN never compares equal, assigning NaN marks this setting as changed every
        /// time.
        /// </summary>
        public float MipMapLevelOfDetailBias { get { return mipMapLevelOfDetailBias; } set { changeMask |= (mipMapLevelOfDetailBias != value) ? MaskMipMapLevelOfDetailBias : 0; mipMapLevelOfDetailBias = value; } }

        /// <summary>
        /// samplerIndex must be a valid sampler slot on the device, and each field is read from
        /// that same slot.
        /// </summary>
        public void CaptureState(GraphicsDevice device, int samplerIndex)
        {
            addressU = device.SamplerStates[samplerIndex].AddressU;
            addressV = device.SamplerStates[samplerIndex].AddressV;
            addressW = device.SamplerStates[samplerIndex].AddressW;
            magFilter = device.SamplerStates[samplerIndex].MagFilter;
            minFilter = device.SamplerStates[samplerIndex].MinFilter;
            mipFilter = device.SamplerStates[samplerIndex].MipFilter;
            borderColor = device.SamplerStates[samplerIndex].BorderColor;
            maxAnisotropy = device.SamplerStates[samplerIndex].MaxAnisotropy;
            maxMipLevel = device.SamplerStates[samplerIndex].MaxMipLevel;
            mipMapLevelOfDetailBias = device.SamplerStates[samplerIndex].MipMapLevelOfDetailBias;

            // Cleared last, so the mask records only changes made after this snapshot.
            changeMask = 0;
        }

        /// <summary>
        /// Writes every field whatever changeMask holds, and leaves the mask as it is.
        /// </summary>
        public void ApplyState(GraphicsDevice device, int samplerIndex)
        {
            device.SamplerStates[samplerIndex].AddressU = addressU;
            device.SamplerStates[samplerIndex].AddressV = addressV;
            device.SamplerStates[samplerIndex].AddressW = addressW;
            device.SamplerStates[samplerIndex].MagFilter = magFilter;
            device.SamplerStates[samplerIndex].MinFilter = minFilter;
            device.SamplerStates[samplerIndex].MipFilter = mipFilter;
            device.SamplerStates[samplerIndex].BorderColor = borderColor;
            device.SamplerStates[samplerIndex].MaxAnisotropy = maxAnisotropy;
            device.SamplerStates[samplerIndex].MaxMipLevel = maxMipLevel;
            device.SamplerStates[samplerIndex].MipMapLevelOfDetailBias = mipMapLevelOfDetailBias;
        }
    }
}
